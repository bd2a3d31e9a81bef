/*
 * Forwards Unity's OnBecameInvisible to the shared Lua function as LuaEventType.OnBecameInvisible
 * with the target object.
 */
using UnityEngine;

public class BecameInvisibleScript : BehaviourScript {
    void OnBecameInvisible() {
        if (mLuaFunc != null) {
            LuaManager.CallFunction(
                mLuaFunc, 
                self != null ? self : this.gameObject,
                LuaEventType.OnBecameInvisible
            );
        }
    }
}
