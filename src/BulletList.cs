/*
 * Keeps a list of in-flight projectile records and steps each one every frame. When a record
 * reports IsOver, it is passed to the Lua function "AppearEvent" with its object and OnBulletOver,
 * then removed. Lua adds entries through LuaAddBullet, which unpacks its stack arguments into
 * AddBullet. InvalidBulletById sets the invalid flag on entries whose source or target id matches,
 * and CleanAll drops every entry without notifying Lua.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;

public class BulletList : MonoBehaviour {
	private List<Bullet> bulletList = new List<Bullet>();
	/// <summary>
	/// Looked up lazily on the first finished bullet and then reused for every later notification.
	/// </summary>
	private LuaFunction mLuaFunc;

	void Update() {
		int i;
		int length = bulletList.Count;
		// The count is taken once, so every entry present at the start of the frame is stepped
		// before any entry is removed.
		for(i = 0;i < length;i++) { 
			bulletList[i].Update();
		}
		// Walks backwards so removing index i only shifts entries that have already been checked.
		for(i = length - 1;i >= 0;i--) { 
			if(bulletList[i].IsOver()) {
				if(mLuaFunc == null) {
					mLuaFunc = LuaManager.GetFunction("AppearEvent");
				}
				// Lua is told before the record is dropped, so the callback still gets the
				// bullet's own GameObject as its first argument.
				LuaManager.CallFunction(mLuaFunc, new object[] {bulletList[i].self, LuaEventType.OnBulletOver});
				bulletList.Remove(bulletList[i]);
			}
		}
	}

	public void AddBullet(int fromId, int toId, float flyTime, float flyHeight, float fromOffsetX, float fromOffsetY, float fromOffsetZ, float toOffsetX, float toOffsetY, float toOffsetZ, GameObject fromGameObject, GameObject toGameObject, GameObject self) {
		Bullet bullet = new Bullet();
		bullet.fromId = fromId;
		bullet.toId = toId;
		bullet.flyTime = flyTime;
		bullet.flyHeight = flyHeight;
		bullet.fromOffsetX = fromOffsetX;
		bullet.fromOffsetY = fromOffsetY;
		bullet.fromOffsetZ = fromOffsetZ;
		bullet.toOffsetX = toOffsetX;
		bullet.toOffsetY = toOffsetY;
		bullet.toOffsetZ = toOffsetZ;
		bullet.fromTransform = fromGameObject.transform;
		bullet.toTransform = toGameObject.transform;
		bullet.startTime = Time.time;
		bullet.self = self;
		bullet.selfTransform = self.transform;
		bullet.invalid = false;
		// The first step runs at creation, so the record has already been updated once before the
		// next frame's Update reaches it.
		bullet.Update();
		bulletList.Add(bullet);
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaAddBullet(System.IntPtr luaState) {
		// Stack slot 1 holds the BulletList and slots 2 to 14 hold the AddBullet arguments in
		// order, so 14 values are popped.
		int nargs = 14;
		BulletList bulletList = (BulletList)Lua.tonetobject(luaState, 1);
		int fromId = (int)LuaDLL.lua_tonumber(luaState, 2);
		int toId = (int)LuaDLL.lua_tonumber(luaState, 3);
		float flyTime = (float)LuaDLL.lua_tonumber(luaState, 4);
		float flyHeight = (float)LuaDLL.lua_tonumber(luaState, 5);
		float fromOffsetX = (float)LuaDLL.lua_tonumber(luaState, 6);
		float fromOffsetY = (float)LuaDLL.lua_tonumber(luaState, 7);
		float fromOffsetZ = (float)LuaDLL.lua_tonumber(luaState, 8);
		float toOffsetX = (float)LuaDLL.lua_tonumber(luaState, 9);
		float toOffsetY = (float)LuaDLL.lua_tonumber(luaState, 10);
		float toOffsetZ = (float)LuaDLL.lua_tonumber(luaState, 11);
		GameObject fromGameObject = (GameObject)Lua.tonetobject(luaState, 12);
		GameObject toGameObject = (GameObject)Lua.tonetobject(luaState, 13);
		GameObject self = (GameObject)Lua.tonetobject(luaState, 14);
		LuaDLL.lua_pop(luaState, nargs);
		bulletList.AddBullet(fromId, toId, flyTime, flyHeight, fromOffsetX, fromOffsetY, fromOffsetZ, toOffsetX, toOffsetY, toOffsetZ, fromGameObject, toGameObject, self);
		// Returning 0 gives the Lua caller no results.
		return 0;
	}

	public void CleanAll() {
		bulletList.Clear();
	}

	public void InvalidBulletById(int id) {
		int i;
		int length = bulletList.Count;
		for(i = 0;i < length;i++) { 
			// A bullet matches whether the id is its target or its source.
			if(id == bulletList[i].toId || id == bulletList[i].fromId) {
				bulletList[i].invalid = true;
			}
		}
	}
}
