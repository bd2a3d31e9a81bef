/*
 * Forwards Unity's OnDisable to the shared Lua function as LuaEventType.OnDisable with the target
 * object.
 */
using UnityEngine;

public class DisableScript : BehaviourScript {
    void OnDisable() {
        if (mLuaFunc != null) {

            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.OnDisable
            );
        }
    }
}
