/*
 * Forwards Unity's FixedUpdate to the shared Lua function as LuaEventType.FixedUpdate with the
 * target object.
 */
using UnityEngine;

public class FixedUpdateScript : BehaviourScript
{
    void FixedUpdate()
    {
        if (mLuaFunc != null)
        {
            LuaManager.CallFunction(
                mLuaFunc,
                self!=null? self:this.gameObject,
                LuaEventType.FixedUpdate
            );
        }
    }
}
