/*
 * Forwards Unity's OnMouseDown to the shared Lua function as LuaEventType.OnMouseDown with the
 * target object.
 */
using UnityEngine;

public class MouseDownScript : BehaviourScript {
    void OnMouseDown() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.OnMouseDown
            );
        }
    }
}
