// Small replacement for the LuaInterface library: the bridge that carries .NET objects in and out of Lua.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public class ObjectTranslator
    {
        internal const string ChunkName = "=luainterface";
        const string InitCode = @"local marker = ...
local select, error, tostring, traceback = select, error, tostring, debug.traceback
local function check(...)
  if (...) == marker then error((select(2, ...)), 3) end
  return ...
end
return function(f) return function(...) return check(f(...)) end end,
  function(m) return traceback(tostring(m), 2) end, traceback";

        class Member
        {
            public FieldInfo F;
            public PropertyInfo P;
            public MethodInfo[] M;
            public bool Empty { get { return F == null && P == null && M.Length == 0; } }
        }

        // Same entry for the same reference (and for equal enum values), whatever Equals says.
        class Identity : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return a is Enum ? a.Equals(b) : ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return o is Enum ? o.GetHashCode() : RuntimeHelpers.GetHashCode(o); }
        }

        static readonly IntPtr marker = Marshal.AllocHGlobal(1);
        static readonly List<object> objects = new List<object>();
        static readonly Stack<int> freeHandles = new Stack<int>();
        static readonly Dictionary<object, int> handles = new Dictionary<object, int>(new Identity());
        static readonly Dictionary<(Type, string, bool), Member> members = new Dictionary<(Type, string, bool), Member>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly List<LuaCSFunction> keep = new List<LuaCSFunction>();
        static readonly HashSet<IntPtr> mainStates = new HashSet<IntPtr>();
        static readonly HashSet<Type> numeric = new HashSet<Type> { typeof(int), typeof(float), typeof(double), typeof(short),
            typeof(byte), typeof(long), typeof(uint), typeof(ushort), typeof(sbyte), typeof(ulong), typeof(decimal) };
        internal static readonly ConcurrentQueue<(IntPtr, int)> released = new ConcurrentQueue<(IntPtr, int)>();
        static IntPtr lastMain;
        static readonly LuaCSFunction callMethod = Guard(CallMethod);

        internal static void Init(IntPtr L)
        {
            mainStates.Add(L);
            lastMain = L;
            byte[] code = Encoding.UTF8.GetBytes(InitCode);
            LuaDLL.luaL_loadbuffer(L, code, (UIntPtr)code.Length, ChunkName);
            LuaDLL.lua_pushlightuserdata(L, marker);
            LuaDLL.lua_pcall(L, 1, 3, 0);
            LuaDLL.lua_setfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.traceback");
            LuaDLL.lua_setfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.onerror");
            LuaDLL.lua_setfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.wrap");
            LuaDLL.lua_createtable(L, 0, 5);
            var meta = new (string, LuaCSFunction)[] { ("__index", Index), ("__newindex", NewIndex),
                ("__tostring", ToStr), ("__eq", Eq), ("__gc", Gc) };
            foreach (var (name, fn) in meta)
            {
                PushGuarded(L, Guard(fn), 0);
                LuaDLL.lua_setfield(L, -2, name);
            }
            LuaDLL.lua_setfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.meta");
            LuaDLL.lua_createtable(L, 0, 0);
            LuaDLL.lua_createtable(L, 0, 1);
            LuaDLL.lua_pushstring(L, "v");
            LuaDLL.lua_setfield(L, -2, "__mode");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.cache");
        }

        public string traceback(IntPtr L)
        {
            int top = LuaDLL.lua_gettop(L);
            LuaDLL.lua_getfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.traceback");
            string s = LuaDLL.lua_pcall(L, 0, 1, 0) == 0 ? LuaDLL.lua_tostring(L, -1) : null;
            LuaDLL.lua_settop(L, top);
            return s;
        }

        public LuaTable getTable(IntPtr L, int index)
        {
            LuaDLL.lua_pushvalue(L, index);
            return new LuaTable(Owner(L), LuaDLL.luaL_ref(L, LuaDLL.LUA_REGISTRYINDEX));
        }

        public LuaFunction getFunction(IntPtr L, int index)
        {
            LuaDLL.lua_pushvalue(L, index);
            return new LuaFunction(Owner(L), LuaDLL.luaL_ref(L, LuaDLL.LUA_REGISTRYINDEX));
        }

        // References are called on the main state, not on the coroutine that handed them over.
        static IntPtr Owner(IntPtr L) { return mainStates.Contains(L) ? L : lastMain; }

        internal static void FreeRefs()
        {
            while (released.TryDequeue(out var r)) LuaDLL.luaL_unref(r.Item1, LuaDLL.LUA_REGISTRYINDEX, r.Item2);
        }

        internal static LuaCSFunction Guard(LuaCSFunction fn)
        {
            LuaCSFunction g = L =>
            {
                try { return fn(L); }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    LuaDLL.lua_settop(L, 0);
                    LuaDLL.lua_pushlightuserdata(L, marker);
                    LuaDLL.lua_pushstring(L, e.Message);
                    return 2;
                }
            };
            keep.Add(g);
            return g;
        }

        // Pushes a guarded function (with nup upvalues taken from the stack) inside the Lua closure that raises its errors.
        internal static void PushGuarded(IntPtr L, LuaCSFunction guarded, int nup)
        {
            LuaDLL.lua_pushcclosure(L, Marshal.GetFunctionPointerForDelegate(guarded), nup);
            LuaDLL.lua_getfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.wrap");
            LuaDLL.lua_insert(L, -2);
            LuaDLL.lua_pcall(L, 1, 1, 0);
        }

        internal static void Push(IntPtr L, object o)
        {
            if (o == null) { LuaDLL.lua_pushnil(L); return; }
            if (o is string s) { LuaDLL.lua_pushstring(L, s); return; }
            if (o is bool b) { LuaDLL.lua_pushboolean(L, b); return; }
            if (numeric.Contains(o.GetType())) { LuaDLL.lua_pushnumber(L, Convert.ToDouble(o)); return; }
            if (o is LuaBase r) { LuaDLL.lua_rawgeti(L, LuaDLL.LUA_REGISTRYINDEX, r.reference); return; }
            bool cached = !o.GetType().IsValueType || o is Enum;
            LuaDLL.lua_getfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.cache");
            if (cached && handles.TryGetValue(o, out int h))
            {
                LuaDLL.lua_rawgeti(L, -1, h);
                if (LuaDLL.lua_type(L, -1) == LuaDLL.LUA_TUSERDATA) { LuaDLL.lua_remove(L, -2); return; }
                LuaDLL.lua_pop(L, 1);
            }
            if (freeHandles.Count > 0) { h = freeHandles.Pop(); objects[h] = o; }
            else { h = objects.Count; objects.Add(o); }
            if (cached) handles[o] = h;
            Marshal.WriteInt32(LuaDLL.lua_newuserdata(L, (UIntPtr)4), h);
            LuaDLL.lua_getfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.meta");
            LuaDLL.lua_setmetatable(L, -2);
            if (cached)
            {
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_rawseti(L, -3, h);
            }
            LuaDLL.lua_remove(L, -2);
        }

        // The .NET object of a bridged userdata, else null.
        static object ToObject(IntPtr L, int idx)
        {
            if (LuaDLL.lua_type(L, idx) != LuaDLL.LUA_TUSERDATA || LuaDLL.lua_getmetatable(L, idx) == 0) return null;
            LuaDLL.lua_getfield(L, LuaDLL.LUA_REGISTRYINDEX, "luainterface.meta");
            bool ours = LuaDLL.lua_rawequal(L, -1, -2) != 0;
            LuaDLL.lua_pop(L, 2);
            return ours ? objects[Marshal.ReadInt32(LuaDLL.lua_touserdata(L, idx))] : null;
        }

        internal static object ToNet(IntPtr L, int idx)
        {
            switch (LuaDLL.lua_type(L, idx))
            {
                case LuaDLL.LUA_TNUMBER: return LuaDLL.lua_tonumber(L, idx);
                case LuaDLL.LUA_TSTRING: return LuaDLL.lua_tostring(L, idx);
                case LuaDLL.LUA_TBOOLEAN: return LuaDLL.lua_toboolean(L, idx);
                case LuaDLL.LUA_TFUNCTION: return Lua.translator.getFunction(L, idx);
                case LuaDLL.LUA_TTABLE: return Lua.translator.getTable(L, idx);
                case LuaDLL.LUA_TUSERDATA: return ToObject(L, idx);
                default: return null;
            }
        }

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
            found = all.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            foreach (Assembly a in all)
            {
                if (found != null) break;
                Type[] ts;
                try { ts = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { ts = e.Types; }
                found = ts.FirstOrDefault(t => t != null && t.Name == name);
            }
            if (found != null) types[name] = found;
            return found;
        }

        static Member Find(Type t, string name, bool isStatic)
        {
            if (members.TryGetValue((t, name, isStatic), out Member m)) return m;
            BindingFlags f = BindingFlags.Public | (isStatic ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            m = new Member
            {
                F = t.GetFields(f).FirstOrDefault(x => x.Name == name),
                P = t.GetProperties(f).FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0),
                M = t.GetMethods(f).Where(x => x.Name == name && !x.ContainsGenericParameters).ToArray()
            };
            members[(t, name, isStatic)] = m;
            return m;
        }

        // A Type's own static members come first; then the members of the object itself.
        static Member Lookup(object o, string name, out bool isStatic)
        {
            Member m = o is Type t ? Find(t, name, true) : null;
            isStatic = m != null && !m.Empty;
            return isStatic ? m : Find(o.GetType(), name, false);
        }

        static int Index(IntPtr L)
        {
            object o = ToObject(L, 1);
            string name = LuaDLL.lua_type(L, 2) == LuaDLL.LUA_TSTRING ? LuaDLL.lua_tostring(L, 2) : null;
            if (o == null || name == null) { LuaDLL.lua_pushnil(L); return 1; }
            Member m = Lookup(o, name, out bool isStatic);
            object target = isStatic ? null : o;
            if (m.F != null) Push(L, m.F.GetValue(target));
            else if (m.P != null) Push(L, m.P.GetValue(target));
            else if (m.M.Length > 0)
            {
                LuaDLL.lua_pushvalue(L, 1);
                LuaDLL.lua_pushstring(L, name);
                LuaDLL.lua_pushboolean(L, isStatic);
                PushGuarded(L, callMethod, 3);
            }
            else LuaDLL.lua_pushnil(L);
            return 1;
        }

        static int NewIndex(IntPtr L)
        {
            object o = ToObject(L, 1);
            string name = LuaDLL.lua_tostring(L, 2);
            Member m = Lookup(o, name, out bool isStatic);
            object target = isStatic ? null : o;
            if (m.F != null) m.F.SetValue(target, Value(L, 3, m.F.FieldType));
            else if (m.P != null) m.P.SetValue(target, Value(L, 3, m.P.PropertyType));
            else throw new LuaException("no field or property '" + name + "' on " + o.GetType());
            return 0;
        }

        static int ToStr(IntPtr L)
        {
            LuaDLL.lua_pushstring(L, ToObject(L, 1)?.ToString() ?? "null");
            return 1;
        }

        static int Eq(IntPtr L)
        {
            LuaDLL.lua_pushboolean(L, Equals(ToObject(L, 1), ToObject(L, 2)));
            return 1;
        }

        static int Gc(IntPtr L)
        {
            int h = Marshal.ReadInt32(LuaDLL.lua_touserdata(L, 1));
            object o = objects[h];
            objects[h] = null;
            freeHandles.Push(h);
            if (o != null && handles.TryGetValue(o, out int current) && current == h) handles.Remove(o);
            return 0;
        }

        // Upvalues: the object (a Type for statics), the method name, whether it is static.
        static int CallMethod(IntPtr L)
        {
            int self = LuaDLL.LUA_GLOBALSINDEX - 1;
            object o = ToObject(L, self);
            string name = LuaDLL.lua_tostring(L, self - 1);
            bool isStatic = LuaDLL.lua_toboolean(L, self - 2);
            int top = LuaDLL.lua_gettop(L);
            // The object is skipped only when it is passed as the first argument, so both
            // obj:Name(...) and obj.Name(...) reach the method here. LuaInterface always takes the
            // first argument as the target of an instance method.
            int first = top >= 1 && LuaDLL.lua_rawequal(L, 1, self) != 0 ? 2 : 1;
            int n = top - first + 1;
            MethodInfo best = null;
            int bestScore = -1;
            foreach (MethodInfo m in Find(isStatic ? (Type)o : o.GetType(), name, isStatic).M)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (n > ps.Length || n < ps.Count(p => !p.IsOptional)) continue;
                int s = 0;
                for (int i = 0; i < n && s >= 0; i++)
                {
                    int c = Score(L, first + i, ps[i].ParameterType);
                    s = c == 0 ? -1 : s + c;
                }
                if (s > bestScore) { best = m; bestScore = s; }
            }
            if (best == null) throw new LuaException("no overload of '" + name + "' fits the arguments");
            ParameterInfo[] bp = best.GetParameters();
            object[] args = new object[bp.Length];
            for (int i = 0; i < bp.Length; i++) args[i] = i < n ? ToType(L, first + i, bp[i].ParameterType) : Type.Missing;
            object r = best.Invoke(isStatic ? null : o, args);
            if (best.ReturnType == typeof(void)) return 0;
            Push(L, r);
            return 1;
        }

        // How well the Lua value fits the type: 0 not at all, higher is better.
        static int Score(IntPtr L, int idx, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            bool obj = t == typeof(object);
            switch (LuaDLL.lua_type(L, idx))
            {
                case LuaDLL.LUA_TNIL:
                case LuaDLL.LUA_TNONE:
                    return !t.IsValueType || u != t ? 2 : 0;
                case LuaDLL.LUA_TNUMBER:
                    if (numeric.Contains(u))
                    {
                        double d = LuaDLL.lua_tonumber(L, idx);
                        bool floating = u == typeof(double) || u == typeof(float) || u == typeof(decimal);
                        if (!floating && (d < Convert.ToDouble(u.GetField("MinValue").GetValue(null)) || d > Convert.ToDouble(u.GetField("MaxValue").GetValue(null)))) return 0;
                        return floating ? (d == Math.Floor(d) ? 3 : 4) : (d == Math.Floor(d) ? 4 : 1);
                    }
                    return u.IsEnum ? 2 : obj ? 1 : 0;
                case LuaDLL.LUA_TSTRING:
                    return u == typeof(string) ? 4 : obj ? 1 : 0;
                case LuaDLL.LUA_TBOOLEAN:
                    return u == typeof(bool) ? 4 : obj ? 1 : 0;
                case LuaDLL.LUA_TUSERDATA:
                    object o = ToObject(L, idx);
                    if (o == null) return 0;
                    if (o.GetType() == u) return 4;
                    if (obj) return 1;
                    if (u.IsInstanceOfType(o)) return 3;
                    return o is Enum && numeric.Contains(u) ? 1 : 0;
                case LuaDLL.LUA_TFUNCTION:
                    return u == typeof(LuaFunction) ? 4 : IsDelegate(u) ? 3 : obj ? 1 : 0;
                case LuaDLL.LUA_TTABLE:
                    return u == typeof(LuaTable) ? 4 : u.IsInterface ? 3 : obj ? 1 : 0;
            }
            return 0;
        }

        static bool IsDelegate(Type t) { return t.IsSubclassOf(typeof(MulticastDelegate)) && t != typeof(MulticastDelegate); }

        static object ToType(IntPtr L, int idx, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            switch (LuaDLL.lua_type(L, idx))
            {
                case LuaDLL.LUA_TNUMBER:
                    double d = LuaDLL.lua_tonumber(L, idx);
                    if (u.IsEnum) return Enum.ToObject(u, (long)d);
                    return numeric.Contains(u) ? Convert.ChangeType(d, u) : d;
                case LuaDLL.LUA_TFUNCTION:
                    if (IsDelegate(u)) return new DelegateGenerator(Lua.translator, u).extractGenerated(L, idx);
                    break;
                case LuaDLL.LUA_TTABLE:
                    if (u.IsInterface) return new ClassGenerator(Lua.translator, u).extractGenerated(L, idx);
                    break;
                case LuaDLL.LUA_TUSERDATA:
                    object o = ToObject(L, idx);
                    return o is Enum && numeric.Contains(u) ? Convert.ChangeType(o, u) : o;
            }
            return ToNet(L, idx);
        }

        static object Value(IntPtr L, int idx, Type t)
        {
            if (Score(L, idx, t) == 0) throw new LuaException("cannot convert the value to " + t);
            return ToType(L, idx, t);
        }

        // Converts a value that came out of Lua to the type a .NET caller expects.
        internal static object ChangeType(object v, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null) return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            if (u.IsInstanceOfType(v)) return v;
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(v));
            if (v is LuaFunction f && IsDelegate(u)) return CodeGeneration.Instance.GetDelegate(u, f);
            if (v is LuaTable tb && u.IsInterface) return CodeGeneration.Instance.GetClassInstance(u, tb);
            return Convert.ChangeType(v, u);
        }
    }
}
