/*
 * Ray casts against the scene's colliders and returns the hit point. One C# method returns a
 * flattened Vector3 or null, and two Lua entry points return the point as one object or as three
 * numbers.
 */
using UnityEngine;
using LuaInterface;

public class HHPhysics {
    /// <summary>
    /// A single static result shared by both Lua wrappers, overwritten on each cast.
    /// </summary>
    static RaycastHit hit = new RaycastHit();
	/// <summary>
	/// The hit parameter is overwritten by the out call, so its incoming value is never read. A hit
	/// gives its x and z with y set to 0.
	/// </summary>
	public static object Raycast(Ray csRay, RaycastHit hit){
		if (Physics.Raycast(csRay, out hit)) {
			return new Vector3(hit.point.x, 0 ,hit.point.z);
		} else {
			return null;
		}
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaRaycast(System.IntPtr luaState) {
        int nargs = 1;
        Ray ray = (Ray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        // A miss returns 0 results, so the Lua caller sees nil.
        if (Physics.Raycast(ray, out hit)) {
            Lua.pushnetobject(luaState, hit.point);
            return 1;
        } else {
            return 0;
        }
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaRaycast2(System.IntPtr luaState) {
        int nargs = 1;
        Ray ray = (Ray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        // The coordinates are pushed as x, y, z, in the order Lua receives the three results.
        if (Physics.Raycast(ray, out hit)) {
            Vector3 point = hit.point;
            LuaDLL.lua_pushnumber(luaState, point.x);
            LuaDLL.lua_pushnumber(luaState, point.y);
            LuaDLL.lua_pushnumber(luaState, point.z);
            return 3;
        } else {
            return 0;
        }
    }

}
