/*
 * Keeps a translator and a type so extractGenerated can turn the Lua table at a stack position
 * into a generated instance of that type.
 */
using System;

namespace LuaInterface
{		
	internal class ClassGenerator
	{
		ObjectTranslator translator;
		Type klass;

		public ClassGenerator(ObjectTranslator translator, Type klass)
		{
			this.translator = translator;
			this.klass = klass;
		}

		public object extractGenerated(IntPtr luaState, int stackPos)
		{
			return CodeGeneration.Instance.GetClassInstance(klass, translator.getTable(luaState, stackPos));
		}
	}
}
