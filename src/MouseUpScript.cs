/*
 * Forwards Unity's OnMouseUp to the shared Lua function as LuaEventType.OnMouseUp with the target
 * object.
 */
using UnityEngine;

public class MouseUpScript : BehaviourScript {
    void OnMouseUp() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.OnMouseUp
            );
        }
    }
}
