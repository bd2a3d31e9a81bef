/*
 * Hosts the single Lua state and, in release mode, serves Lua modules from a packed script blob.
 * Start loads the script blob and its index from downloaded resources or from the built-in
 * Resources, then builds a table from module name to byte range. It registers a native require
 * callback and replaces Lua's require with one that checks package.loaded before calling it. Only
 * then are the other managers initialised and the Lua entry module required. Other code reaches
 * Lua through the static CallFunction and GetFunction helpers, and UpdatePushError hands errors
 * queued by AddError to the Lua ErrorLog function.
 */
using System;
using LuaInterface;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public class LuaManager : MonoBehaviour
{
    public static Lua mLua = new Lua();
    /// <summary>
    /// Lua wrapper installed as the global require. A module already in package.loaded is returned
    /// directly; otherwise cs_Require loads it from the blob.
    /// </summary>
    public static string RequireStr = @"_G.require = function(path)                    
	if _G.package.loaded[path] then             
		return _G.package.loaded[path]          
	end                                         
return cs_Require(path)      						
end                                            
";
    /// <summary>
    /// Compiles a module's source with its name as chunk name and runs it. It then returns whatever
    /// package.loaded holds for that name, so a chunk runs again on each require unless it stores
    /// itself there. Compile errors are raised as Lua errors.
    /// </summary>
    public static string LoadFileStr = @"function loadFileStr(str, fileName)         
	local f,err = loadstring(str, fileName)  
	if f then                                
		f()                           		 
		return _G.package.loaded[fileName]   
	else                                     
		error(err)                           
	end                                      
end                                         
";

    /// <summary>
    /// Forces blob loading and the custom require even when Config.platform is null.
    /// </summary>
    public bool EnforceRunInRelease = false;
    /// <summary>
    /// Cache of looked-up Lua functions by global name.
    /// </summary>
    public static Dictionary<string, LuaFunction> mLuaFunctionList = new Dictionary<string, LuaFunction>();
    /// <summary>
    /// Maps each module name to its {begin, end} byte offsets in mLuaBytes; filled by
    /// ReadLuaListFile.
    /// </summary>
    public static Dictionary<string, int[]> mLuaFileList = new Dictionary<string, int[]>();
    public static byte[] mLuaBytes;
    public static bool IsInit = false;
    /// <summary>
    /// Lua errors waiting to be passed to ErrorLog on the next UpdatePushError.
    /// </summary>
    static List<LuaError> ErrorList = new List<LuaError>();
    /// <summary>
    /// Held in a field so the delegate stays reachable while the Lua state keeps a pointer to it.
    /// </summary>
    LuaCSFunction cs_Require;
    IEnumerator Start()
    {

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Downloaded copies under ResPath take precedence over the built-in Resources. Each is an
        // asset bundle whose main asset is a TextAsset holding the bytes.
        if (Config.platform != null || EnforceRunInRelease == true)
        {
			

			byte[] mBytes;

			
			AssetBundleCreateRequest mAssetBundle;

            if (File.Exists(Config.ResPath + "11"))
            {
				mBytes = File.ReadAllBytes(Config.ResPath + "11");
                
				mAssetBundle = AssetBundle.CreateFromMemory(mBytes);
                yield return mAssetBundle;
                mLuaBytes = (mAssetBundle.assetBundle.mainAsset as TextAsset).bytes;
                // Unload(false) releases the bundle but keeps loaded assets, so the bytes already
                // taken remain valid.
                mAssetBundle.assetBundle.Unload(false);
            }
            else
            {
                mLuaBytes = (Resources.Load("11") as TextAsset).bytes;
            }

            if (File.Exists(Config.ResPath + "22"))
            {
				mBytes = File.ReadAllBytes(Config.ResPath + "22");

				mAssetBundle = AssetBundle.CreateFromMemory(mBytes);
                yield return mAssetBundle;
                mBytes = (mAssetBundle.assetBundle.mainAsset as TextAsset).bytes;
                mAssetBundle.assetBundle.Unload(false);
            }
            else
            {
                mBytes = (Resources.Load("22") as TextAsset).bytes;
            }

            // Both the index and the script bytes must be ready before any require can be served.
            ReadLuaListFile(mBytes);

            RegistRequire();
        }
        BaseManager.init();
        StyleManager.init();
        // Order matters here: cs_Require is already registered, and loadFileStr must exist before
        // the first require below reaches it.
        if (Config.platform != null || EnforceRunInRelease == true)
        {
			mLua.DoString(RequireStr);
            mLua.DoString(LoadFileStr);
        }

        // Outside release mode this goes through Lua's standard require.
        mLua.DoString("require 'LuaScript.init'");

        GuiManager.init();
        
        IsInit = true;

    }

    /// <summary>
    /// Lua报错调用
    /// </summary>
    /// <param name="luaError"></param>
    public static void AddError(LuaError luaError)
    {
        ErrorList.Add(luaError);
    }
    /// <summary>
    /// 逻辑线程每帧检测
    /// </summary>
    public static void UpdatePushError()
    {
        // Errors are delivered newest first, then the queue is emptied.
        int count = ErrorList.Count;
        if (count > 0)
        {

            for (int i = count - 1; i > -1; i--)
            {
                LuaError error = ErrorList[i];

                LuaFunction luaFunction = GetFunction("ErrorLog");

                CallFunction(luaFunction, new object[] { error.error, error.traceBack });

            }
            ErrorList.Clear();
        }


    }
    public static IntPtr luaState
    {
        get { return mLua.luaState; }
    }
    public void RegistRequire()
    {
        cs_Require = require;

        LuaDLL.lua_pushstdcallcfunction(mLua.luaState, cs_Require);
        LuaDLL.lua_setglobal(mLua.luaState, "cs_Require");
    }
    public void ReadLuaListFile(byte[] mBytes)
    {
        // Index entries start at byte 998; with 998 bytes or fewer there are no entries. Each
        // entry is a 32-bit size followed by that many bytes, each reduced by 55. The last eight
        // hold the begin and end offsets, and the rest is the UTF-8 module name. Example: size 20
        // gives a 12-byte name, begin from bytes 12 to 15 and end from 16 to 19.
        Int32 index = 998;
        if (mBytes.Length > index)
        {
            do
            {
                Int32 size = BitConverter.ToInt32(mBytes, index);
                index += 4;
                Byte[] fileNameBytes = new Byte[size];
                Array.Copy(mBytes, index, fileNameBytes, 0, size);
                index += size;
                for (Int32 i = 0; i < fileNameBytes.Length; i++)
                    fileNameBytes[i] -= 55;
                string fileName = Encoding.UTF8.GetString(fileNameBytes, 0, size - 8);
                Int32 begin = BitConverter.ToInt32(fileNameBytes, size - 8);
                Int32 end = BitConverter.ToInt32(fileNameBytes, size - 4);
                // A repeated name keeps the last range read.
                mLuaFileList[fileName] = new int[] { begin, end };
            } while (index < mBytes.Length);
        }

    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int require(IntPtr luaState)
    {
        // The module name is the argument on top of the stack; it is popped before any result is
        // pushed.
        string fileName = LuaDLL.lua_tostring(luaState, -1);
        LuaDLL.lua_pop(luaState, 1);
        // Unknown names return no values, so the Lua wrapper's call yields nil.
        if (!mLuaFileList.ContainsKey(fileName))
        {
            Debug.Log("not find " + fileName + "\n" + Lua.translator.traceback(luaState));

			return 0;
        }
        int[] range = mLuaFileList[fileName];

        try
        {
            // The range excludes its end: bytes from begin up to end minus one are copied, and
            // each is reduced by 55 before UTF-8 decoding.
            int size = range[1] - range[0];
            byte[] tempBytes = new byte[size];
            Array.Copy(mLuaBytes, range[0], tempBytes, 0, size);

            for (Int32 i = 0; i < tempBytes.Length; i++)
                tempBytes[i] -= 55;
            string sData = System.Text.Encoding.UTF8.GetString(tempBytes);

            LuaDLL.lua_getglobal(luaState, "loadFileStr");
            LuaDLL.lua_pushstring(luaState, sData);
            LuaDLL.lua_pushstring(luaState, fileName);
            // Calls loadFileStr(source, name) for one result, which stays on the stack as this
            // function's single return value.
            LuaDLL.lua_call(luaState, 2, 1);

            return 1;
        }
        catch (Exception e)
        {
            // Exceptions from the copy or the Lua call are logged with a Lua traceback, and the
            // module yields nothing.
            string message = "require Error:" + fileName + "\n" + e.ToString();
            message += "\n" + Lua.translator.traceback(mLua.luaState);

            Debug.Log(message);
           
			return 0;
        }
    }

    /// <summary>
    /// 直接无参数调用Lua方法
    /// </summary>
    /// <param name="funcName"></param>
    /// <returns></returns>
    public static object[] CallFunction(string funcName)
    {
        if (IsInit == true)
        {
            // funcName is spliced into Lua source, so it must be a Lua expression; xpcall routes
            // failures to the Lua ErrorLog handler. Returns null until Start has finished.
            return mLua.DoString("xpcall(" + funcName + ", ErrorLog)");
        }
        return null;
    }

    /// <summary>
    /// 调用Lua方法,有参数
    /// </summary>
    /// <param name="func"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static object[] CallFunction(LuaFunction func, params object[] args)
    {
        return mLua.callFunction(func, args);
    }

    /// <summary>
    /// 获取函数用
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static LuaFunction GetFunction(string name)
    {
        LuaFunction func;
        mLuaFunctionList.TryGetValue(name, out func);
        // A missing or null-like cached entry is looked up again, and the result is cached even if
        // null. A function defined later is therefore picked up on a later call.
        if (func == null || func.Equals(null))
        {
            func = mLua.GetFunction(name);
            mLuaFunctionList[name] = func;
        }
        return func;
    }

    /// <summary>
    /// 相当于lua_tonumber(lua,-1);
    /// </summary>
    /// <returns></returns>
    public static int readInt()
    {
        // Reads the top of the stack without popping it.
        return Convert.ToInt32(LuaDLL.lua_tonumber(mLua.luaState, -1));
    }

    /// <summary>
    /// 当前lua的堆栈数量
    /// </summary>
    /// <returns></returns>
    public static int getTop()
    {
        return LuaDLL.lua_gettop(mLua.luaState);
    }
}
