/*
 * Forwards Unity's OnDestroy to the shared Lua function as LuaEventType.OnDestroy with the target
 * object.
 */
using UnityEngine;

public class DestroyScript : BehaviourScript
{
	void OnDestroy(){
        if (mLuaFunc != null)
        {
            LuaManager.CallFunction(
                mLuaFunc,
                self != null ? self : this.gameObject,
                LuaEventType.OnDestroy
            );
        }
	}
}
