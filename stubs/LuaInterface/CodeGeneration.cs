// Small replacement for the LuaInterface library: delegates and interface instances backed by Lua.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LuaInterface
{
    public class CodeGeneration
    {
        public static readonly CodeGeneration Instance = new CodeGeneration();
        static readonly MethodInfo callLua = typeof(CodeGeneration).GetMethod(nameof(CallLua), BindingFlags.NonPublic | BindingFlags.Static);

        // A delegate of delegateType that calls func with its arguments and converts the first result.
        public Delegate GetDelegate(Type delegateType, LuaFunction func)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Call(callLua, Expression.Constant(func), Expression.Constant(invoke.ReturnType, typeof(Type)),
                Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void)) body = Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        // An instance of interfaceType whose methods call table:Name(...).
        public object GetClassInstance(Type interfaceType, LuaTable table)
        {
            // DispatchProxy.Create accepts only an interface type and throws for any other type,
            // while LuaInterface's generator can also build a subclass of a class here.
            object proxy = DispatchProxy.Create(interfaceType, typeof(LuaProxy));
            ((LuaProxy)proxy).table = table;
            return proxy;
        }

        static object CallLua(LuaFunction func, Type returnType, object[] args)
        {
            object[] r = func.Call(args);
            return returnType == typeof(void) ? null : ObjectTranslator.ChangeType(r.Length > 0 ? r[0] : null, returnType);
        }

        public class LuaProxy : DispatchProxy
        {
            internal LuaTable table;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                object[] all = new object[(args?.Length ?? 0) + 1];
                all[0] = table;
                args?.CopyTo(all, 1);
                LuaFunction f = table[method.Name] as LuaFunction;
                if (f != null) return CallLua(f, method.ReturnType, all);
                return ObjectTranslator.ChangeType(null, method.ReturnType == typeof(void) ? typeof(object) : method.ReturnType);
            }
        }
    }
}
