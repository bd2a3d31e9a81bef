/*
 * Forwards Unity's OnBecameVisible to the shared Lua function as LuaEventType.OnBecameVisible with
 * the target object.
 */
using UnityEngine;

public class OnBecameVisibleScript : BehaviourScript {
    void OnBecameVisible() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject, 
                LuaEventType.OnBecameVisible
            );
        }
    }
}
