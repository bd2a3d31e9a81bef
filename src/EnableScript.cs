/*
 * Forwards Unity's OnEnable to the shared Lua function as LuaEventType.OnEnable with the target
 * object.
 */
using UnityEngine;

public class EnableScript : BehaviourScript {
    void OnEnable() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.OnEnable
            );
        }
    }
}
