/*
 * Makes registered seagulls follow the hero. Each frame, every seagull is set to a stored hero
 * position plus the offset it was given when added. Lua scripts drive it through the two static
 * callbacks, which take the SeagullList and the other arguments off the Lua stack, pop them and
 * forward the call.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Keeps each seagull at the offset from the hero it had when it was added.
/// </summary>
public class SeagullList : MonoBehaviour {
	private List<GameObject> seagullList = new List<GameObject>();
	/// <summary>
	/// Kept at the same index as seagullList.
	/// </summary>
	private List<Vector3> offsetList = new List<Vector3>();
	private Vector3 heroPosition = new Vector3(0, 0, 0);

	void Update() {
		for (int i = 0; i < seagullList.Count; i++) {
			GameObject seagull = seagullList[i];
			// Equals(null) also catches a destroyed seagull, which is left where it was.
			if (seagull == null || seagull.Equals(null)) {
				continue;
			}
			seagull.transform.position = heroPosition + offsetList[i];
		}
	}

	public void AddSeagull(GameObject seagull) {
		seagullList.Add(seagull);
		// The offset is measured from the hero position stored at this moment. For example, hero
		// (5,0,0) and gull (7,1,0) give an offset of (2,1,0), so after SetHeroPosition(10,0,0)
		// Update puts the gull at (12,1,0).
		offsetList.Add(seagull.transform.position - heroPosition);
	}

	public void SetHeroPosition(float x, float y, float z) {
		heroPosition = new Vector3(x, y, z);
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaSetSeagull(System.IntPtr luaState) {
		int nargs = 2;
		SeagullList seagullList = (SeagullList)Lua.tonetobject(luaState, 1);
		GameObject seagull = (GameObject)Lua.tonetobject(luaState, 2);
		LuaDLL.lua_pop(luaState, nargs);
		seagullList.AddSeagull(seagull);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaSetHeroPosition(System.IntPtr luaState) {
		int nargs = 4;
		SeagullList seagullList = (SeagullList)Lua.tonetobject(luaState, 1);
		float x = (float)LuaDLL.lua_tonumber(luaState, 2);
		float y = (float)LuaDLL.lua_tonumber(luaState, 3);
		float z = (float)LuaDLL.lua_tonumber(luaState, 4);
		LuaDLL.lua_pop(luaState, nargs);
		seagullList.SetHeroPosition(x, y, z);
		return 0;
	}
}
