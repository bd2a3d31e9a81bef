/*
 * Forwards Unity's Awake to the shared Lua function as LuaEventType.Awake with the target object.
 */
using UnityEngine;

public class AwakeScript : BehaviourScript {
    void Awake() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.Awake
            );
        }
    }
}
