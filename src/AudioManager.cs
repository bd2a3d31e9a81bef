/*
 * Exposes Unity audio controls to Lua scripts as static callbacks, each reading its arguments from
 * the Lua stack by position, popping them, then acting on the passed AudioSource or AudioListener.
 */
using System;
using UnityEngine;
using LuaInterface;

public class AudioManager
{

	/// <summary>
	/// The attribute lets this static method be handed to the Lua runtime as a native callback.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaAudioStop(IntPtr luaState)
	{
		AudioSource audio = (AudioSource)Lua.tonetobject(luaState, 1);
		LuaDLL.lua_pop(luaState, 1);
		audio.Stop();
		// Returning 0 tells Lua that no results were pushed.
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaAudioPlayOneShot(IntPtr luaState)
	{
		AudioSource audio = (AudioSource)Lua.tonetobject(luaState, 1);
		AudioClip clip = (AudioClip)Lua.tonetobject(luaState, 2);
		// lua_tonumber yields a double, narrowed to the float AudioSource expects.
		float volume = (float)LuaDLL.lua_tonumber(luaState, 3);
		LuaDLL.lua_pop(luaState, 3);
		audio.PlayOneShot(clip, volume);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaAudioPlayLoop(IntPtr luaState)
	{
		AudioSource audio = (AudioSource)Lua.tonetobject(luaState, 1);
		AudioClip clip = (AudioClip)Lua.tonetobject(luaState, 2);
		float volume = (float)LuaDLL.lua_tonumber(luaState, 3);
		LuaDLL.lua_pop(luaState, 3);
		// Volume and clip are assigned before Play so playback starts with them.
		audio.volume = volume;
		audio.clip = clip;
		audio.Play();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaAudioStopLoop(IntPtr luaState)
	{
		AudioSource audio = (AudioSource)Lua.tonetobject(luaState, 1);
		LuaDLL.lua_pop(luaState, 1);
		audio.clip = null;
		return 0;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaSetAudioListenerEnabled(IntPtr luaState)
    {
        AudioListener listener = (AudioListener)Lua.tonetobject(luaState, 1);
        // Lua truthiness applies here.
        bool boolean = LuaDLL.lua_toboolean(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        listener.enabled = boolean;
        return 0;
    }
}
