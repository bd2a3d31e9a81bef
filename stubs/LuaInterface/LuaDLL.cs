// Small replacement for the LuaInterface library: the Lua 5.1 C API calls, on Debian's liblua5.1.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr luaState);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public static class LuaDLL
    {
        const string DLL = "liblua5.1.so.0";
        internal const int LUA_REGISTRYINDEX = -10000, LUA_GLOBALSINDEX = -10002, LUA_MULTRET = -1;
        internal const int LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TNUMBER = 3, LUA_TSTRING = 4,
            LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7;

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr luaL_newstate();
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void luaL_openlibs(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int luaL_loadbuffer(IntPtr L, byte[] buff, UIntPtr size, string name);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int luaL_ref(IntPtr L, int t);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void luaL_unref(IntPtr L, int t, int r);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_gettop(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_remove(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_insert(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_type(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_toboolean")] static extern int toboolean(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_rawequal(IntPtr L, int a, int b);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_pushnil(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern void lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_pushboolean")] static extern void pushboolean(IntPtr L, int b);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr lua_newuserdata(IntPtr L, UIntPtr size);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_getstack(IntPtr L, int level, IntPtr ar);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] internal static extern int lua_getinfo(IntPtr L, string what, IntPtr ar);

        public static bool lua_toboolean(IntPtr L, int idx) { return toboolean(L, idx) != 0; }
        public static void lua_pushboolean(IntPtr L, bool b) { pushboolean(L, b ? 1 : 0); }
        public static void lua_pop(IntPtr L, int n) { lua_settop(L, -n - 1); }
        public static void lua_getglobal(IntPtr L, string name) { lua_getfield(L, LUA_GLOBALSINDEX, name); }
        public static void lua_setglobal(IntPtr L, string name) { lua_setfield(L, LUA_GLOBALSINDEX, name); }

        // As the C API: the string ends at its first zero byte.
        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null) { lua_pushnil(L); return; }
            byte[] b = Encoding.UTF8.GetBytes(s);
            int n = Array.IndexOf(b, (byte)0);
            lua_pushlstring(L, b, (UIntPtr)(n < 0 ? b.Length : n));
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            IntPtr p = lua_tolstring(L, idx, out UIntPtr len);
            return p == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(p, (int)len);
        }

        // The function reaches Lua behind a Lua closure that turns a caught .NET exception into error().
        public static void lua_pushstdcallcfunction(IntPtr L, LuaCSFunction function)
        {
            ObjectTranslator.PushGuarded(L, ObjectTranslator.Guard(function), 0);
        }

        // Runs protected; a Lua error comes back as a LuaException carrying the message and traceback.
        public static void lua_call(IntPtr L, int nargs, int nresults)
        {
            ObjectTranslator.FreeRefs();
            int b = lua_gettop(L) - nargs;
            lua_getfield(L, LUA_REGISTRYINDEX, "luainterface.onerror");
            lua_insert(L, b);
            // In LuaInterface, lua_call is the plain C call with no protection. This stub goes
            // through lua_pcall with the registered handler instead, so a Lua error turns into a
            // LuaException.
            int r = lua_pcall(L, nargs, nresults, b);
            lua_remove(L, b);
            if (r != 0)
            {
                string m = lua_tostring(L, -1);
                lua_pop(L, 1);
                throw new LuaException(m);
            }
        }
    }
}
