/*
 * Forwards Unity's Reset to the shared Lua function as LuaEventType.Reset with the target object.
 */
using UnityEngine;


public class ResetScript : BehaviourScript { 

    void Reset() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.Reset
            );
        }
    }
}
