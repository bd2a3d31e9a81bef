/*
 * Keeps a translator and a delegate type so extractGenerated can wrap the Lua function at a stack
 * position as a generated delegate of that type.
 */
using System;
using System.Reflection.Emit;

namespace LuaInterface
{		
	internal class DelegateGenerator
	{
		ObjectTranslator translator;
		Type delegateType;

		public DelegateGenerator(ObjectTranslator translator, Type delegateType)
		{
			this.translator = translator;
			this.delegateType = delegateType;
		}

		public object extractGenerated(IntPtr luaState, int stackPos)
		{
			return CodeGeneration.Instance.GetDelegate(delegateType, translator.getFunction(luaState, stackPos));
		}
	}
}
