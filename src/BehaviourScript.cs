/*
 * Base for components that forward Unity events to one Lua function, shared by all instances and
 * looked up lazily. Each call passes self when it is live, or else the component's own GameObject.
 */
using UnityEngine;
using LuaInterface;

public class BehaviourScript : MonoBehaviour
{
    static LuaFunction _mLuaFunc;

    public LuaFunction mLuaFunc
    {
        get
        {
            // A null lookup result is not cached, so the lookup runs again on the next access.
            if (_mLuaFunc == null)
            {
                _mLuaFunc = LuaManager.GetFunction("AppearEvent");
            }
            return _mLuaFunc;
        }
    }

    public GameObject _self;

    public GameObject self
    {
        get 
        {
            // Equals(null) is true for a destroyed Unity object, which is reported as null.
            if (_self==null || _self.Equals(null))
            {
                return null;
            }
            return _self;
        }

        set 
        {
            _self = value;
        }
    }

    void AnimationEvent(int type)
    {
        if (mLuaFunc != null)
        {
            LuaManager.CallFunction(
                mLuaFunc,
                self != null ? self : this.gameObject,
                type
            );
        }
    }
}
