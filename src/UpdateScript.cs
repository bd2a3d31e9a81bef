/*
 * Forwards Unity's Update each frame to the shared Lua function as LuaEventType.Update with the
 * target object.
 */
using UnityEngine;

public class UpdateScript : BehaviourScript {
    void Update() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.Update
            );
        }
    }
}
