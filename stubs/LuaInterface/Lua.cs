// Small replacement for the LuaInterface library: the Lua state, its globals, and references to Lua values.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public class Lua
    {
        public static ObjectTranslator translator = new ObjectTranslator();
        public IntPtr luaState;

        public Lua()
        {
            luaState = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(luaState);
            // Only the bridge is set up here. Unlike LuaInterface, no luanet table with helpers
            // such as import_type is defined in the Lua state.
            ObjectTranslator.Init(luaState);
        }

        public object[] DoString(string chunk)
        {
            int top = LuaDLL.lua_gettop(luaState);
            byte[] b = Encoding.UTF8.GetBytes(chunk);
            if (LuaDLL.luaL_loadbuffer(luaState, b, (UIntPtr)b.Length, chunk) != 0)
            {
                string m = LuaDLL.lua_tostring(luaState, -1);
                LuaDLL.lua_settop(luaState, top);
                throw new LuaException(m);
            }
            LuaDLL.lua_call(luaState, 0, LuaDLL.LUA_MULTRET);
            return PopResults(luaState, top);
        }

        public LuaFunction GetFunction(string name)
        {
            // The whole name is used as one global key, so a dotted path is not followed into
            // nested tables as LuaInterface's GetFunction does.
            LuaDLL.lua_getglobal(luaState, name);
            LuaFunction f = LuaDLL.lua_type(luaState, -1) == LuaDLL.LUA_TFUNCTION ? translator.getFunction(luaState, -1) : null;
            LuaDLL.lua_pop(luaState, 1);
            return f;
        }

        public object[] callFunction(LuaFunction func, object[] args)
        {
            return Call(luaState, func, args);
        }

        public object this[string name]
        {
            get
            {
                // A dotted name is read and written as a single global, whereas LuaInterface walks
                // the path through nested tables.
                LuaDLL.lua_getglobal(luaState, name);
                object o = tonetobject(luaState, -1);
                LuaDLL.lua_pop(luaState, 1);
                return o;
            }
            set
            {
                pushnetobject(luaState, value);
                LuaDLL.lua_setglobal(luaState, name);
            }
        }

        // "source:line" of the innermost running Lua function (lua_Debug: what at 24, source at 32,
        // currentline at 40, short_src at 56 on 64-bit).
        public string GetPath()
        {
            IntPtr ar = Marshal.AllocHGlobal(256);
            try
            {
                for (int level = 0; LuaDLL.lua_getstack(luaState, level, ar) != 0; level++)
                {
                    LuaDLL.lua_getinfo(luaState, "Sl", ar);
                    string what = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(ar, 24));
                    if ((what == "Lua" || what == "main") && Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(ar, 32)) != ObjectTranslator.ChunkName)
                        return Marshal.PtrToStringAnsi(ar + 56) + ":" + Marshal.ReadInt32(ar, 40);
                }
                return "";
            }
            finally { Marshal.FreeHGlobal(ar); }
        }

        public static object tonetobject(IntPtr L, int index) { return ObjectTranslator.ToNet(L, index); }
        public static void pushnetobject(IntPtr L, object o) { ObjectTranslator.Push(L, o); }
        public static Type findType(string name) { return ObjectTranslator.FindType(name); }

        internal static object[] Call(IntPtr L, LuaBase func, object[] args)
        {
            int top = LuaDLL.lua_gettop(L);
            pushnetobject(L, func);
            int n = args == null ? 0 : args.Length;
            for (int i = 0; i < n; i++) pushnetobject(L, args[i]);
            LuaDLL.lua_call(L, n, LuaDLL.LUA_MULTRET);
            return PopResults(L, top);
        }

        static object[] PopResults(IntPtr L, int top)
        {
            object[] r = new object[LuaDLL.lua_gettop(L) - top];
            for (int i = 0; i < r.Length; i++) r[i] = tonetobject(L, top + 1 + i);
            LuaDLL.lua_settop(L, top);
            return r;
        }
    }

    // A Lua value held in the registry; a collected reference is released on the next call into Lua.
    public abstract class LuaBase
    {
        internal readonly IntPtr L;
        internal readonly int reference;

        internal LuaBase(IntPtr L, int reference) { this.L = L; this.reference = reference; }

        ~LuaBase() { ObjectTranslator.released.Enqueue((L, reference)); }
    }

    public class LuaFunction : LuaBase
    {
        internal LuaFunction(IntPtr L, int reference) : base(L, reference) { }

        public object[] Call(params object[] args) { return Lua.Call(L, this, args); }
    }

    public class LuaTable : LuaBase
    {
        internal LuaTable(IntPtr L, int reference) : base(L, reference) { }

        public object this[string field]
        {
            get
            {
                Lua.pushnetobject(L, this);
                LuaDLL.lua_getfield(L, -1, field);
                object o = Lua.tonetobject(L, -1);
                LuaDLL.lua_pop(L, 2);
                return o;
            }
            set
            {
                Lua.pushnetobject(L, this);
                Lua.pushnetobject(L, value);
                LuaDLL.lua_setfield(L, -2, field);
                LuaDLL.lua_pop(L, 1);
            }
        }
    }
}
