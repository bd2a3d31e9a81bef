/*
 * Wraps a single asset load, either a WWW request for a URL or a file read from disk and turned
 * into an asset bundle in memory. LuaLoader builds one and hands it to Lua, which can poll isDone
 * and then read mainAsset, text, bytes or error. destroy releases the WWW request or the bundle,
 * whichever the loader holds.
 */
using UnityEngine;
using System.IO;
using LuaInterface;

public class HHLoader {
    public WWW mWWW;
    public AssetBundleCreateRequest mAssetBundle;
    private string _url;
    private LuaFunction _mLuaFunc;
    public HHLoader(string url, bool fromWWW) {
        _url = url;
        if (fromWWW) {
            mWWW = new WWW(url);
        } else {
            // A missing file is reported to Lua as NotFile with a null object. Both mWWW and
            // mAssetBundle then stay null, so isDone stays false and mainAsset stays null.
            if (!File.Exists(url)) {
                LuaFunction tLuaFunction = LuaManager.GetFunction("AppearEvent");
                LuaManager.CallFunction(tLuaFunction, new object[]{null, LuaEventType.NotFile});
                return;
            }
            byte[] bytes = File.ReadAllBytes(url);
            mAssetBundle = AssetBundle.CreateFromMemory(bytes);
        }
    }
    private LuaFunction mLuaFunc {
        get { 
            if (_mLuaFunc == null) {
                _mLuaFunc = LuaManager.GetFunction("AppearEvent");
            }
            return _mLuaFunc;
        }
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaLoader(System.IntPtr luaState) {
        int nargs = 2;
        string url = LuaDLL.lua_tostring(luaState, 1);
        bool fromWWW = LuaDLL.lua_toboolean(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        HHLoader lp = new HHLoader(url, fromWWW);
        Lua.pushnetobject(luaState, lp);
        return 1;
    }

    /// <summary>
    /// The WWW result is checked first. It counts only if the request is done and produced a
    /// bundle.
    /// </summary>
    public object mainAsset {
        get {
            if (mWWW != null && mWWW.isDone && mWWW.assetBundle != null) {
                return mWWW.assetBundle.mainAsset;
            }
            if (mAssetBundle != null && mAssetBundle.isDone) {
            return mAssetBundle.assetBundle.mainAsset;
            }
            return null;
        }
    }
    public bool isDone {
        get { 
    		if (mWWW != null && mWWW.isDone) {
            	return true;
        	}
        	if (mAssetBundle != null && mAssetBundle.isDone) {
            	return true;
        	}

            return false;
        }
    }
    public string url {
        get {
            return _url;
        }
    }
    /// <summary>
    /// Text and bytes exist only on the WWW path; a file-based loader returns null for both.
    /// </summary>
    public string text {
        get {
            if (mWWW != null) {
                return mWWW.text;
            }
            return null;
        }
    }
    public byte[] bytes {
        get {
            if (mWWW != null) {
                return mWWW.bytes;
            }
            return null;
        }
    }
    public object error {
        get {
            if (mWWW != null && mWWW.error != null) {
                return mWWW.error;
            }
            return null;
        }
    }
    public void destroy() {
        if (mWWW != null) {
            mWWW.Dispose();
        } else if (mAssetBundle != null) {
            // Unload(false) frees the bundle but keeps any assets already loaded from it.
            mAssetBundle.assetBundle.Unload(false);
        }
    }
}
