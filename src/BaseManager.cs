/*
 * Bridges a Lua state to Unity and .NET. The constructor wraps static C# callbacks, its own and
 * those of other classes, in LuaCSFunction delegates and publishes each one as a Lua global. init
 * then creates the instance and stores it as cs_Base. Most callbacks follow the Lua C-function
 * convention: read arguments by stack index from 1, pop them, push results and return how many
 * were pushed. Lua can build .NET objects by calling CsFindType for a Type, then CsInitObjectArr
 * for a typed argument array, then CsInitClass; the instance methods InitClass, RunFunc,
 * RunStaticFunc and SetFieldOrProperty do similar reflection work from names and report caught
 * exceptions to the Lua function ErrorLog.
 */
using System;
using System.Reflection;
using UnityEngine;
using LuaInterface;
//脚本与C#交互
public class BaseManager
{
    /// <summary>
    /// Each delegate is kept in an instance field as well as pushed to Lua. Native code holds only
    /// a function pointer, which the garbage collector does not track, so these fields keep the
    /// delegates reachable while this instance is alive.
    /// </summary>
    LuaCSFunction CsSetMainTexture, CsGetName, CsSetName, CsSetMaterial, CsSetActive, CsSetPosition, CsSetScale, CsRotate, CsWorldToScreenPoint, CsScreenPointToRay, CsInitObjectArr, CsInitClass;
    LuaCSFunction CsFindChild;
    LuaCSFunction CsGetComponent;
    LuaCSFunction CsGetComponentInChildren;
    LuaCSFunction CsSetParent;

    /// <summary>
    /// These delegates are bound to HHByteArray handlers in the constructor; their argument layout
    /// is defined there.
    /// </summary>
    LuaCSFunction CsByteClear;
    LuaCSFunction CsByteJoinShort;
    LuaCSFunction CsByteReadBool;
    LuaCSFunction CsByteReadByte;
    LuaCSFunction CsByteReadbytes;
    LuaCSFunction CsByteReadInt;
    LuaCSFunction CsByteReadShort;
    LuaCSFunction CsByteReadUTF_1;
    LuaCSFunction CsByteReadUTF_2;
    LuaCSFunction CsByteWriteByte;
    LuaCSFunction CsByteWriteBytes;
    LuaCSFunction CsByteWriteInt;
    LuaCSFunction CsByteWriteShort;
    LuaCSFunction CsByteWriteUTF_1;
    LuaCSFunction CsByteWriteUTF_2;

    LuaCSFunction CsByteGetLength;

    /// <summary>
    /// Bound to HHSocket handlers; the constructor publishes them under the CsSocket prefix.
    /// </summary>
    LuaCSFunction CsSocketSendData;
    LuaCSFunction CsSocketUpdate;
    LuaCSFunction CsSocketConnected;

    /// <summary>
    /// Bound to CRC16.LuaCrc and CRC16.LuaReset.
    /// </summary>
    LuaCSFunction CsCrc;
    LuaCSFunction CsCrcReset;

    LuaCSFunction CsRaycast;
    LuaCSFunction CsRaycast2;

    LuaCSFunction CsGetMousePosition;
    LuaCSFunction CsGetMoveTouchInfo;
    LuaCSFunction CsGetTouchInfo;
    LuaCSFunction CsGetTouch;
    LuaCSFunction CsGetTouchCount;
    LuaCSFunction CsGetTouchs;
    LuaCSFunction CsGetKeyDown;
    LuaCSFunction CsLoad;
    LuaCSFunction CsCurrentEventEqualsType;
    LuaCSFunction CsUnloadAsset;
    LuaCSFunction CsInstantiate;
    LuaCSFunction CsInstantiateInParent;
    LuaCSFunction CsDestroy;
    LuaCSFunction CsCreateGUIStyle;
    LuaCSFunction CsFindPath;
    LuaCSFunction CsAddPathPoint;
    LuaCSFunction CsAddPathLine;
    LuaCSFunction CsAnimationPlay;
    LuaCSFunction CsAudioStop;
    LuaCSFunction CsAudioPlayOneShot;
    LuaCSFunction CsAudioPlayLoop;
    LuaCSFunction CsAudioStopLoop;
    LuaCSFunction CsSetAudioListenerEnabled;
    LuaCSFunction CsPrint;
    LuaCSFunction CsFindType;
    LuaCSFunction CsGetValue;
    LuaCSFunction CsGetTime;

    /// <summary>
    /// Emit passes this color for every particle it creates. Nothing in this class reassigns it, so
    /// emitted particles start with Color.black.
    /// </summary>
    static Color color = Color.black;
    /// <summary>
    /// Scratch vectors shared by SetPosition, SetScale, WorldToScreenPoint, ScreenPointToRay, Emit
    /// and TranslateParticle. Each callback sets the vector before it reads it, so no value carries
    /// over between calls. Vector3 is a struct, so assigning it to a transform or passing it to a
    /// method copies it, and later reuse does not change earlier results.
    /// </summary>
    static Vector3 tVector3 = new Vector3(0, 0, 0), tVector3_2 = new Vector3(0, 0, 0);
    
    LuaCSFunction CsSetHeroPosition;
    LuaCSFunction CsSetSeagull;

    LuaCSFunction CsAddBullet;

	/// <summary>
	/// CheckStack hands its arguments back to Lua; PushStack returns nothing.
	/// </summary>
	LuaCSFunction CsCheckStack;
	LuaCSFunction CsPushStack;

	LuaCSFunction CsSetColor;

	LuaCSFunction CsCreateColor;

    LuaCSFunction CsSet3DText;
    LuaCSFunction CsSetHpBar;
    LuaCSFunction CsSet3DTextDepth;


    LuaCSFunction CsEmit;
    LuaCSFunction CsTranslateParticle;
    LuaCSFunction CsClearParticle;

    LuaCSFunction CsIsNull;

    LuaCSFunction CsStringLength;
    LuaCSFunction CsStringSub;

    /// <summary>
    /// Bound to HHLoader.LuaLoader and published as CSLoader, with a capital S unlike the other Cs
    /// globals.
    /// </summary>
    LuaCSFunction CSLoader;

    /// <summary>
    /// LuaManager.luaState must already be open, because every registration below pushes into it.
    /// init is the only shown caller.
    /// </summary>
    public BaseManager()
    {
        // Unity calls LogCallback for every log message from then on; only errors and exceptions
        // are forwarded to LuaManager.
        Application.RegisterLogCallback(LogCallback);
        // Method-group conversion creates a delegate per callback. Each delegate must be assigned
        // to its field before it is pushed.
        CsGetName = GetName;
        CsSetName = SetName;
        CsSetMaterial = SetMaterial;
        CsSetMainTexture = SetMainTexture;
        CsSetScale = SetScale;
        CsSetPosition = SetPosition;
        CsRotate = Rotate;
        CsWorldToScreenPoint = WorldToScreenPoint;
        CsScreenPointToRay = ScreenPointToRay;
        CsInitObjectArr = InitObjectArr;
        CsInitClass = LuaInitClass;
        CsSetActive = SetActive;
        CsFindChild = FindChild;
        CsGetComponent = GetComponent;
        CsGetComponentInChildren = GetComponentInChildren;
        CsSetParent = SetParent;

        // Each pair pushes the delegate as a C function, and lua_setglobal pops it into the named
        // global, so the stack height is unchanged after every pair. Registration order does not
        // matter, because each global is independent.
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetMainTexture);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetMainTexture");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetName);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetName");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetName);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetName");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetMaterial);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetMaterial");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetActive);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetActive");

        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetPosition);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetPosition");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetScale);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetScale");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsRotate);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsRotate");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsWorldToScreenPoint);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsWorldToScreenPoint");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsScreenPointToRay);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsScreenPointToRay");

        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsInitObjectArr);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsInitObjectArr");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsInitClass);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsInitClass");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsFindChild);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsFindChild");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetComponent);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetComponent");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetComponentInChildren);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetComponentInChildren");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetParent);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetParent");

        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetActive);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetActive");


		// Global names add the CsByte prefix to the handler name, e.g. HHByteArray.LuaReadInt is
		// published as CsByteReadInt and LuaGetLength as CsByteGetLength.
		CsByteClear = HHByteArray.LuaClear;
        CsByteJoinShort = HHByteArray.LuaJoinShort;
        CsByteReadBool = HHByteArray.LuaReadBool;
        CsByteReadByte = HHByteArray.LuaReadByte;
        CsByteReadbytes = HHByteArray.LuaReadbytes;
        CsByteReadInt = HHByteArray.LuaReadInt;
        CsByteReadShort = HHByteArray.LuaReadShort;
        CsByteReadUTF_1 = HHByteArray.LuaReadUTF_1;
        CsByteReadUTF_2 = HHByteArray.LuaReadUTF_2;
        CsByteWriteByte = HHByteArray.LuaWriteByte;
        CsByteWriteBytes = HHByteArray.LuaWriteBytes;
        CsByteWriteInt = HHByteArray.LuaWriteInt;
        CsByteWriteShort = HHByteArray.LuaWriteShort;
        CsByteWriteUTF_1 = HHByteArray.LuaWriteUTF_1;
        CsByteWriteUTF_2 = HHByteArray.LuaWriteUTF_2;
        CsByteGetLength = HHByteArray.LuaGetLength;

        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteClear);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteClear");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteJoinShort);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteJoinShort");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadBool);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadBool");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadByte);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadByte");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadbytes);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadbytes");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadInt);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadInt");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadShort);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadShort");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadUTF_1);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadUTF_1");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteReadUTF_2);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteReadUTF_2");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteByte);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteByte");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteBytes);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteBytes");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteInt);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteInt");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteShort);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteShort");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteUTF_1);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteUTF_1");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteWriteUTF_2);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteWriteUTF_2");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsByteGetLength);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsByteGetLength");

        CsSocketSendData = HHSocket.LuaSendData;
        CsSocketUpdate = HHSocket.LuaUpdate;
        CsSocketConnected = HHSocket.LuaSocketConnected;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSocketSendData);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSocketSendData");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSocketUpdate);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSocketUpdate");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSocketConnected);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSocketConnected");

        CsCrc = CRC16.LuaCrc;
        CsCrcReset = CRC16.LuaReset;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCrc);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsCrc");
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCrcReset);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsCrcReset");

        // Both ray casts come from HHPhysics, and each is published under a different global.
        CsRaycast = HHPhysics.LuaRaycast;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsRaycast);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsRaycast");

        CsRaycast2 = HHPhysics.LuaRaycast2;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsRaycast2);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsRaycast2");

        // The input callbacks from here on are static methods of this class, defined below.
        CsGetMousePosition = GetMousePosition;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetMousePosition);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetMousePosition");

	    CsGetMoveTouchInfo = GetMoveTouchInfo;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetMoveTouchInfo);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetMoveTouchInfo");

	    CsGetTouchInfo = GetTouchInfo;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetTouchInfo);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetTouchInfo");

        CsGetTouch = GetTouch;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetTouch);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetTouch");

        CsGetTouchs = GetTouchs;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetTouchs);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetTouchs");

        CsGetTouchCount = GetTouchCount;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetTouchCount);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetTouchCount");

        CsGetKeyDown = GetKeyDown;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetKeyDown);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetKeyDown");

        CsLoad = Load;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsLoad);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsLoad");

        CsInstantiate = Instantiate;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsInstantiate);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsInstantiate");

        CsInstantiateInParent = InstantiateInParent;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsInstantiateInParent);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsInstantiateInParent");

        CsDestroy = Destroy;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsDestroy);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsDestroy");

        CsCreateGUIStyle = CreateGUIStyle;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCreateGUIStyle);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsCreateGUIStyle");

	    CsUnloadAsset = UnloadAsset;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsUnloadAsset);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsUnloadAsset");

        CsCurrentEventEqualsType = CurrentEventEqualsType;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCurrentEventEqualsType);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsCurrentEventEqualsType");

        // Path-finding handlers live in PathFindManager; FindPath is published as CsFindPath, and
        // the Lua-prefixed ones drop that prefix.
        CsFindPath = PathFindManager.FindPath;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsFindPath);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsFindPath");

        CsAddPathPoint = PathFindManager.LuaAddPathPoint;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAddPathPoint);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAddPathPoint");

        CsAddPathLine = PathFindManager.LuaAddPathLine;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAddPathLine);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAddPathLine");

        CsAnimationPlay = AnimationPlay;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAnimationPlay);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAnimationPlay");

        // Audio handlers come from AudioManager; the Lua prefix of each method becomes Cs in the
        // global name.
        CsAudioStop = AudioManager.LuaAudioStop;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAudioStop);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAudioStop");

        CsAudioPlayOneShot = AudioManager.LuaAudioPlayOneShot;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAudioPlayOneShot);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAudioPlayOneShot");


        CsAudioPlayLoop = AudioManager.LuaAudioPlayLoop;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAudioPlayLoop);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAudioPlayLoop");

        CsAudioStopLoop = AudioManager.LuaAudioStopLoop;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAudioStopLoop);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAudioStopLoop");

        CsSetAudioListenerEnabled = AudioManager.LuaSetAudioListenerEnabled;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetAudioListenerEnabled);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetAudioListenerEnabled");

        // The global name differs from the method name here: CsPrint calls LuaPrint, CsFindType
        // calls LuaFindType and CsGetTime calls LuaGetTime.
        CsPrint = LuaPrint;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsPrint);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsPrint");

        CsGetValue = GetValue;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetValue);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetValue");

        CsFindType = LuaFindType;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsFindType);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsFindType");

        CsGetTime = LuaGetTime;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsGetTime);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsGetTime");


        // SeagullList and BulletList provide these handlers; only their global names are set here.
        CsSetHeroPosition = SeagullList.LuaSetHeroPosition;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetHeroPosition);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetHeroPosition");

        CsSetSeagull = SeagullList.LuaSetSeagull;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetSeagull);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetSeagull");


        CsAddBullet = BulletList.LuaAddBullet;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsAddBullet);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsAddBullet");


		CsCheckStack = CheckStack;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCheckStack);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsCheckStack");
        CsPushStack = PushStack;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsPushStack);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsPushStack");


		CsSetColor = SetColor;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetColor);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetColor");


		CsCreateColor = CreateColor;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsCreateColor);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsCreateColor");


        CsSet3DText = Set3DText;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSet3DText);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSet3DText");

        CsSetHpBar = SetHpBar;
		LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetHpBar);
		LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetHpBar");

        CsEmit = Emit;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsEmit);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsEmit");

        CsTranslateParticle = TranslateParticle;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsTranslateParticle);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsTranslateParticle");

        CsClearParticle = ClearParticle;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsClearParticle);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsClearParticle");


		CsSet3DTextDepth = Set3DTextDepth;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSet3DTextDepth);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsSet3DTextDepth");


        CsIsNull = IsNull;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsIsNull);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsIsNull");


        CsStringLength = LuaStringLength;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsStringLength);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsStringLength");
        CsStringSub = LuaStringSub;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsStringSub);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CsStringSub");

        // Lua scripts must use the exact spelling CSLoader to reach this handler.
        CSLoader = HHLoader.LuaLoader;
        LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CSLoader);
        LuaDLL.lua_setglobal(LuaManager.luaState, "CSLoader");
    }

    /// <summary>
    /// Only Error and Exception entries are forwarded. Warnings, asserts and plain log messages
    /// return without any effect.
    /// </summary>
    void LogCallback(string info, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            // The traceback is taken from the Lua state at the moment Unity logs the message. It
            // therefore shows the Lua call stack active at that time, alongside the C# stack trace
            // from Unity.
            string trace = Lua.translator.traceback(LuaManager.luaState);
            LuaError tError = new LuaError();
            tError.error = info + "\n" + stackTrace;
            tError.traceBack = trace;
            // The error is handed to LuaManager rather than thrown, so logging itself never
            // interrupts the caller.
            LuaManager.AddError(tError);
        }

    }

    /// <summary>
    /// Call only after LuaManager has created luaState and mLua, because the constructor pushes
    /// into that state. Calling it again would publish every global from a new instance and replace
    /// cs_Base.
    /// </summary>
    public static void init()
    {

        var cs = new BaseManager();
        // The instance becomes the Lua global cs_Base, so scripts can reach its public instance
        // methods such as InitClass, RunFunc and NewObjectArr. It also keeps the instance, and
        // with it the delegate fields, referenced.
        LuaManager.mLua["cs_Base"] = cs;

    }

   /// <summary>
   /// MonoPInvokeCallback marks a static method that native Lua calls back into; AOT-compiled Mono
   /// builds need it on such callbacks. Arguments are an Animation and a clip name; nothing is
   /// returned to Lua.
   /// </summary>
   [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AnimationPlay(IntPtr luaState)
    {
        Animation tAnimation = (Animation)Lua.tonetobject(luaState, 1);
        String tClipName = LuaDLL.lua_tostring(luaState, 2);
        // Both arguments are popped before Play runs, so the stack holds no leftovers even though
        // no result is pushed.
        LuaDLL.lua_pop(luaState, 2);
        tAnimation.Play(tClipName);
        return 0;
    }


     [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GetValue(IntPtr luaState)
    {
        // Reads one element of a .NET byte array held in Lua. The index is 0-based and truncated,
        // so for bytes {10, 20, 30} an index of 1.7 gives 20. An index outside the array throws
        // IndexOutOfRangeException.
        byte[] tBytes = (byte[])Lua.tonetobject(luaState, 1);
        int i = (int)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        LuaDLL.lua_pushnumber(luaState, tBytes[i]);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaPrint(IntPtr luaState)
    {
        // The argument is read as a string and popped before logging.
        string tString = LuaDLL.lua_tostring(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // When the argument yields no string, the path from mLua.GetPath() is logged instead, so a
        // print of nothing still produces a line.
        if (tString == null || tString.Equals(null))
        {
            string tPath = LuaManager.mLua.GetPath();
            Debug.Log(tPath);
        }
        else
        {
            Debug.Log(tString);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaGetTime(IntPtr luaState)
    {
        // Time.time is the scaled game time in seconds at the start of the current frame, so calls
        // within one frame return the same value.
        LuaDLL.lua_pushnumber(luaState, Time.time);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaFindType(IntPtr luaState)
    {
        // Pushes the resolved Type object. GetComponent, GetComponentInChildren and LuaInitClass
        // expect a type argument in this form.
        string str = LuaDLL.lua_tostring(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        Type tType = Lua.findType(str);
        Lua.pushnetobject(luaState, tType);
        return 1;
    }

     [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int CurrentEventEqualsType(IntPtr luaState)
    {
        // The argument is unboxed as int, so it must arrive from tonetobject as a boxed int. A
        // boxed double or another enum type throws InvalidCastException.
        EventType eventType = (EventType)(int)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Event.current is null outside GUI event processing, so a call from elsewhere throws
        // here.
        bool tBool = Event.current.type.Equals(eventType);
        LuaDLL.lua_pushboolean(luaState, tBool);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetKeyDown(IntPtr luaState)
    {
        // Same unboxing rule as above, for a KeyCode value. Input.GetKeyDown is true only during
        // the frame in which the key went down.
        KeyCode keyCode = (KeyCode)(int)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        LuaDLL.lua_pushboolean(luaState, Input.GetKeyDown(keyCode));
        return 1;
    }


     [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetMousePosition(IntPtr luaState)
    {
        // Pushes Input.mousePosition as a boxed Vector3 in screen pixels; its z is 0.
        Lua.pushnetobject(luaState, Input.mousePosition);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetMoveTouchInfo(IntPtr luaState)
    {
		// The index must lie between 0 and Input.touchCount minus 1, as used by Input.GetTouch.
		int i = (int)LuaDLL.lua_tonumber(luaState, 1);
		LuaDLL.lua_pop(luaState, 1);
		Touch tTouch = Input.GetTouch(i);
        Vector2 tPoint = tTouch.position;
        
        // Returns four numbers: x, y, dx, dy. If the phase is not Moved, the delta is reported as
        // zero, e.g. a touch that just began at (100, 200) gives 100, 200, 0, 0.
        if (tTouch.phase != TouchPhase.Moved)
        {
            LuaDLL.lua_pushnumber(luaState, tPoint.x);
            LuaDLL.lua_pushnumber(luaState, tPoint.y);
            LuaDLL.lua_pushnumber(luaState, 0);
            LuaDLL.lua_pushnumber(luaState, 0);
            return 4;
        }
        
        // For a moving touch the delta is the movement since the last frame. A finger moving from
        // (100, 200) to (110, 195) gives 110, 195, 10, -5.
        Vector2 tDelta = tTouch.deltaPosition;

        LuaDLL.lua_pushnumber(luaState, tPoint.x);
        LuaDLL.lua_pushnumber(luaState, tPoint.y);
        LuaDLL.lua_pushnumber(luaState, tDelta.x);
        LuaDLL.lua_pushnumber(luaState, tDelta.y);

        return 4;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetTouchInfo(IntPtr luaState)
    {
        // Unlike GetMoveTouchInfo, the delta is returned in every phase, whatever the phase is.
        int i = (int)LuaDLL.lua_tonumber(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        Touch tTouch = Input.GetTouch(i);
        Vector2 tPoint = tTouch.position;
        Vector2 tDelta = tTouch.deltaPosition;

        LuaDLL.lua_pushnumber(luaState, tPoint.x);
        LuaDLL.lua_pushnumber(luaState, tPoint.y);
        LuaDLL.lua_pushnumber(luaState, tDelta.x);
        LuaDLL.lua_pushnumber(luaState, tDelta.y);
        return 4;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetTouch(IntPtr luaState)
    {
        int i = (int)LuaDLL.lua_tonumber(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Touch is a struct, so Lua receives a boxed copy that does not change when the touch
        // moves in later frames.
        Lua.pushnetobject(luaState, Input.GetTouch(i));
        return 1;
    }
    
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetTouchs(IntPtr luaState)
    {
        // Pushes the current touches array as one .NET object. Lua indexes that array, not a Lua
        // table.
        Lua.pushnetobject(luaState, Input.touches);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetTouchCount(IntPtr luaState)
    {
        // Lua can loop from 0 to this count minus 1 and pass each index to CsGetTouch or
        // CsGetTouchInfo.
        LuaDLL.lua_pushnumber(luaState, Input.touchCount);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Load(IntPtr luaState)
    {
        try
        {
            // The path is resolved by Resources.Load inside a Resources folder, without the file
            // extension. When no asset matches, Load returns null, which is still pushed as the
            // single result.
            string str = LuaDLL.lua_tostring(luaState, 1);
            LuaDLL.lua_pop(luaState, 1);
            Lua.pushnetobject(luaState, UnityEngine.Resources.Load(str));
            return 1;
        }
        catch (Exception e)
        {
            // On an exception the Lua function AppearEvent receives LuaEventType.AssetError and
            // the exception text. The callback then returns no results, so the Lua caller sees
            // nil.
            LuaFunction tFunc = LuaManager.GetFunction("AppearEvent");
            LuaManager.CallFunction(tFunc, null, LuaEventType.AssetError, e.ToString());
        }
        return 0;
    }
     
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Instantiate(IntPtr luaState)
    {
        // Accepts any UnityEngine.Object, so prefabs, materials and other assets can be cloned;
        // the clone is pushed back.
        UnityEngine.Object tObj = (UnityEngine.Object)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        tObj = UnityEngine.Object.Instantiate(tObj);
        Lua.pushnetobject(luaState, tObj);
        return 1;
    }

	/// <summary>
	/// Arguments are prefab, reference transform and parent. The clone is parented first, then takes
	/// tMe's world position and tMe's local scale and rotation.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int InstantiateInParent(IntPtr luaState)
	{
		GameObject tPrefab = (GameObject)Lua.tonetobject(luaState, 1);
		Transform tMe = (Transform)Lua.tonetobject(luaState, 2);
		Transform tParent = (Transform)Lua.tonetobject(luaState, 3);
		LuaDLL.lua_pop(luaState, 3); 
		
        // The clone first appears at the prefab's stored position and rotation; the lines below
        // move it.
        GameObject tObj = UnityEngine.Object.Instantiate(tPrefab) as GameObject;
        Transform tTransf = tObj.transform;
		// Setting parent keeps the clone's world pose; position and local rotation are overwritten
		// right after.
		tTransf.parent = tParent;
		// localScale is copied as a local value, so the world size depends on tParent. If tMe has
		// scale 1 under an unscaled parent and tParent has scale 2, the clone appears twice as
		// large.
		tTransf.localScale = tMe.localScale;
		tTransf.position = tMe.position;
		tTransf.localRotation = tMe.localRotation;
        
		Lua.pushnetobject(luaState, tObj);
		return 1;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Emit(IntPtr luaState)
    {
        // Eleven arguments: the emitter, three numbers for the first vector, three for the second,
        // then four more numbers. All eleven are popped before emitting.
        ParticleEmitter tEmitter = (ParticleEmitter)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        float z = (float)LuaDLL.lua_tonumber(luaState, 4);
        float xx = (float)LuaDLL.lua_tonumber(luaState, 5);
        float yy = (float)LuaDLL.lua_tonumber(luaState, 6);
        float zz = (float)LuaDLL.lua_tonumber(luaState, 7);
        float speed = (float)LuaDLL.lua_tonumber(luaState, 8);
        float energy = (float)LuaDLL.lua_tonumber(luaState, 9);
        float size = (float)LuaDLL.lua_tonumber(luaState, 10);
        float rotationSpeed = (float)LuaDLL.lua_tonumber(luaState, 11);
        LuaDLL.lua_pop(luaState, 11);
		// Both vectors are filled from the shared scratch fields and passed by value to Emit.
		tVector3.Set(x, y, z);
		tVector3_2.Set(xx, yy, zz);
        // The four trailing numbers and the static color are passed positionally in the order
        // shown.
        tEmitter.Emit(tVector3, tVector3_2, speed, energy, color, size, rotationSpeed);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int TranslateParticle(IntPtr luaState)
    {
        ParticleEmitter tEmitter = (ParticleEmitter)Lua.tonetobject(luaState, 1);
        float xx = (float)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);

        // Only the first particleCount entries are shifted.
        int tCount = tEmitter.particleCount;
        Particle[] tParticles = tEmitter.particles;
        for (int i = 0; i < tCount; i++)
        {
            // Each particle is moved along x only: with xx = 0.5, a particle at (2, 1, 0) moves to
            // (2.5, 1, 0). Negative values move particles left.
            tVector3 = tParticles[i].position;
            tVector3.x += xx;
            tParticles[i].position = tVector3;
        }
        // The changed array is assigned back to the particles property so the emitter receives the
        // shifted positions.
        tEmitter.particles = tParticles;
        
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int ClearParticle(IntPtr luaState)
    {
        ParticleEmitter tEmitter = (ParticleEmitter)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Removes every live particle from the emitter at once; nothing is pushed back.
        tEmitter.ClearParticles();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Destroy(IntPtr luaState)
    {
        UnityEngine.Object tObj = (UnityEngine.Object)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Object.Destroy defers the actual destruction until after the current update loop. Within
        // the same frame, Lua may still see the object as alive.
        UnityEngine.Object.Destroy(tObj);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int CreateGUIStyle(IntPtr luaState)
    {
        // Each call returns a new GUIStyle with default settings; Lua configures it through the
        // object bridge.
        Lua.pushnetobject(luaState, new GUIStyle());
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int UnloadAsset(IntPtr luaState)
    {
        UnityEngine.Object tObj = (UnityEngine.Object)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Resources.UnloadAsset releases a loaded asset, not a scene GameObject; objects created
        // by Instantiate are removed with CsDestroy.
        Resources.UnloadAsset(tObj);
        return 0;
    }



    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetActive(IntPtr luaState)
    {
        GameObject tObj = (GameObject)Lua.tonetobject(luaState, 1);
        // lua_toboolean follows Lua truthiness: nil and false deactivate, and every other value,
        // including 0, activates.
        bool tBool = LuaDLL.lua_toboolean(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        tObj.SetActive(tBool);
        return 0;
    
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetName(IntPtr luaState)
    {
        GameObject tObj = (GameObject)Lua.tonetobject(luaState, 1);
        string tName = LuaDLL.lua_tostring(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // Assigns the name directly; a null or empty string is passed through as given.
        tObj.name = tName;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetName(IntPtr luaState)
    {
        GameObject tObj = (GameObject)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // Pushes the name as a Lua string.
        LuaDLL.lua_pushstring(luaState, tObj.name);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetMainTexture(IntPtr luaState)
    {
        Material tMaterial = (Material)Lua.tonetobject(luaState, 1);
        Texture2D tTexture = (Texture2D)Lua.tonetobject(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // Assigns the texture to the material's main texture slot; every renderer sharing that
        // material shows the change.
        tMaterial.mainTexture = tTexture;
        return 0;

    }


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int FindChild(IntPtr luaState)
    {
        Transform tTransf = (Transform)Lua.tonetobject(luaState, 1);
        string tName = LuaDLL.lua_tostring(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // Transform.FindChild looks among direct children by name, and a name containing '/' walks
        // a path such as "Body/Hand".
        tTransf = tTransf.FindChild(tName);
        // A null or destroyed result returns zero values, so the Lua caller receives nil instead
        // of a wrapped dead object.
        if (tTransf == null || tTransf.Equals(null))
        {
            return 0;
        }
        Lua.pushnetobject(luaState, tTransf);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetComponent(IntPtr luaState)
    {
        GameObject tObj = (GameObject)Lua.tonetobject(luaState, 1);
        // The second argument must be a Type object, usually obtained from CsFindType, not a type
        // name string.
        Type tType = (Type)Lua.tonetobject(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // A missing component returns zero values, so Lua gets nil.
        Component tComp = tObj.GetComponent(tType);
        if (tComp == null || tComp.Equals(null))
        {
            return 0;
        }
        Lua.pushnetobject(luaState, tComp);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetParent(IntPtr luaState)
    {
        Transform tTransf = (Transform)Lua.tonetobject(luaState, 1);
        Transform tParent = (Transform)Lua.tonetobject(luaState, 2);
        // Setting Transform.parent keeps the world pose. A nil parent moves the object to the
        // scene root.
        tTransf.parent = tParent;
        LuaDLL.lua_pop(luaState, 2);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetComponentInChildren(IntPtr luaState)
    {
        GameObject tObj = (GameObject)Lua.tonetobject(luaState, 1);
        Type tType = (Type)Lua.tonetobject(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // GetComponentInChildren checks the object itself first, then its descendants, by default
        // only active ones.
        Component tComp = tObj.GetComponentInChildren(tType);
        if (tComp == null || tComp.Equals(null))
        {
            return 0;
        }
        Lua.pushnetobject(luaState, tComp);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetMaterial(IntPtr luaState)
    {
        Renderer tRenderer = (Renderer)Lua.tonetobject(luaState, 1);
        Material tMat = (Material)Lua.tonetobject(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // Assigning Renderer.material gives this renderer its own material instance instead of
        // changing a shared one.
        tRenderer.material = tMat;
        return 0;

    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetPosition(IntPtr luaState)
    {
        Transform tTransf = (Transform)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        float z = (float)LuaDLL.lua_tonumber(luaState, 4);
        LuaDLL.lua_pop(luaState, 4);
		// World-space position; SetScale below sets local scale instead.
		tVector3.Set(x, y, z);
        tTransf.position = tVector3;
        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetScale(IntPtr luaState)
    {
        Transform tTransf = (Transform)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        float z = (float)LuaDLL.lua_tonumber(luaState, 4);
        LuaDLL.lua_pop(luaState, 4);
		tVector3.Set(x, y, z);
        tTransf.localScale = tVector3;
        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Rotate(IntPtr luaState)
    {
        Transform tTransf = (Transform)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        float z = (float)LuaDLL.lua_tonumber(luaState, 4);
        LuaDLL.lua_pop(luaState, 4);
        // Transform.Rotate with three numbers adds Euler degrees in the object's local space; it
        // does not set an absolute rotation.
        tTransf.Rotate(x, y, z);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int WorldToScreenPoint(IntPtr luaState)
    {
        Camera tCamera = (Camera)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        float z = (float)LuaDLL.lua_tonumber(luaState, 4);
        LuaDLL.lua_pop(luaState, 4);
		tVector3.Set(x, y, z);
		// Only x and y in screen pixels are returned; the depth in z is dropped. For a 1920x1080
		// camera looking straight at a point in front of it, the result is about 960, 540.
		tVector3 = tCamera.WorldToScreenPoint(tVector3);
        LuaDLL.lua_pushnumber(luaState, tVector3.x);
        LuaDLL.lua_pushnumber(luaState, tVector3.y);
        return 2;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ScreenPointToRay(IntPtr luaState)
    {

        Camera tCamera = (Camera)Lua.tonetobject(luaState, 1);
        float x = (float)LuaDLL.lua_tonumber(luaState, 2);
        float y = (float)LuaDLL.lua_tonumber(luaState, 3);
        LuaDLL.lua_pop(luaState, 3);
        // z is set to 0; for ScreenPointToRay only the screen x and y select the ray, which is
        // pushed as a boxed Ray.
        tVector3.Set(x, y, 0);
        Ray tRay = tCamera.ScreenPointToRay(tVector3);
        Lua.pushnetobject(luaState, tRay);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int InitObjectArr(IntPtr luaState)
    {
        // Arguments come in (type tag, value) pairs: ("int", 5, "string", "hi") gives an object
        // array holding the int 5 and "hi".
        int tCount = LuaDLL.lua_gettop(luaState);
        // Integer division drops an unpaired last argument: 5 arguments make 2 elements.
        int tObjCount = tCount / 2;
        object[] tObjs = new object[tObjCount];
        for (int i = 0; i < tObjCount; i++)
        {
            string tName = LuaDLL.lua_tostring(luaState, i * 2 + 1);
            // The tag sets the boxed .NET type, which decides which constructor or overload
            // reflection can match. "int" 3 boxes an Int32 and "double" 3 boxes a Double.
            if (tName == "byte")
            {
                tObjs[i] = (byte)LuaDLL.lua_tonumber(luaState, i * 2 + 2);
            }
            else if (tName == "short")
            {
                tObjs[i] = (short)LuaDLL.lua_tonumber(luaState, i * 2 + 2);
            }
            else if (tName == "int")
            {
                tObjs[i] = (int)LuaDLL.lua_tonumber(luaState, i * 2 + 2);
            }
            else if (tName == "double")
            {
                tObjs[i] = LuaDLL.lua_tonumber(luaState, i * 2 + 2);
            }
            else if (tName == "float")
            {
                tObjs[i] = (float)LuaDLL.lua_tonumber(luaState, i * 2 + 2);
            }
            else if (tName == "bool")
            {
                tObjs[i] = LuaDLL.lua_toboolean(luaState, i * 2 + 2);
            }
            else if (tName == "string")
            {
                tObjs[i] = LuaDLL.lua_tostring(luaState, i * 2 + 2);
            }
            else
            {
                // Any other tag, including nil, takes the value as a .NET object from the bridge
                // without conversion.
                tObjs[i] = Lua.tonetobject(luaState, i * 2 + 2);
            }
        }
        // The whole stack is cleared, including an unpaired argument, before the single result is
        // pushed.
        LuaDLL.lua_settop(luaState, 0);
        Lua.pushnetobject(luaState, tObjs);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaInitClass(IntPtr luaState)
    {
        // Expects a Type, e.g. from CsFindType, and an object array, e.g. from CsInitObjectArr.
        // InvokeMember with CreateInstance picks the constructor whose parameters match the
        // runtime types of the array elements.
        Type tType = (Type)Lua.tonetobject(luaState, 1);
        object[] tArgs = (object[])Lua.tonetobject(luaState, 2);
        object tObj = tType.InvokeMember(null, BindingFlags.CreateInstance, null, null, tArgs);
        // The two arguments are popped only after the constructor returns; a constructor exception
        // skips this pop.
        LuaDLL.lua_pop(luaState, 2);
        Lua.pushnetobject(luaState, tObj);
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int CheckStack(IntPtr luaState)
    {
		// Returning the stack height makes every argument a result, so CsCheckStack(a, b) returns
		// a, b unchanged.
		return LuaDLL.lua_gettop(luaState);
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int PushStack(IntPtr luaState)
    {
        return 0;
    }
    
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetColor(IntPtr luaState)
	{
		// Color is a struct, so unboxing copies it. The object Lua passed in keeps its old values,
		// and Lua must use the returned color.
		Color tColor = (Color)Lua.tonetobject(luaState, 1);
		float r = (float)LuaDLL.lua_tonumber(luaState, 2);
		float g = (float)LuaDLL.lua_tonumber(luaState, 3);
		float b = (float)LuaDLL.lua_tonumber(luaState, 4);
		float a = (float)LuaDLL.lua_tonumber(luaState, 5);
        LuaDLL.lua_pop(luaState, 5);

		tColor.r = r;
		tColor.g = g;
		tColor.b = b;
		tColor.a = a;
        
		// The changed copy is boxed again and pushed as a new object.
		Lua.pushnetobject(luaState, tColor);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int CreateColor(IntPtr luaState)
	{
		float r = (float)LuaDLL.lua_tonumber(luaState, 1);
		float g = (float)LuaDLL.lua_tonumber(luaState, 2);
		float b = (float)LuaDLL.lua_tonumber(luaState, 3);
		float a = (float)LuaDLL.lua_tonumber(luaState, 4);
        LuaDLL.lua_pop(luaState, 4);
		
        // Components are passed to the Color constructor as given, so 0 to 1 values such as (1, 0,
        // 0, 1) give opaque red.
        Color tColor = new Color(r, g, b, a);
        Lua.pushnetobject(luaState, tColor);
		return 1;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Set3DText(IntPtr luaState)
    {
        UILabel tLabel = (UILabel)Lua.tonetobject(luaState, 1);
        string tText = LuaDLL.lua_tostring(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // Assigns the text to the UILabel as given.
        tLabel.text = tText;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Set3DTextDepth(IntPtr luaState)
    {
        UILabel tLabel = (UILabel)Lua.tonetobject(luaState, 1);
        int tDepth = (int)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // The depth number is truncated toward zero, e.g. 2.9 becomes 2.
        tLabel.depth = tDepth;
        return 0;
    }

    /// <summary>
    /// tObj is typed object, so == here only checks the reference. Equals(null) dispatches to
    /// UnityEngine.Object and also reports destroyed objects as null.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int IsNull(IntPtr luaState)
    {
        object tObj = Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);
        // A nil argument and a destroyed Unity object both give true.
        if (tObj == null || tObj.Equals(null))
        {
            LuaDLL.lua_pushboolean(luaState, true);
        }else
        {
            LuaDLL.lua_pushboolean(luaState, false);
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetHpBar(IntPtr luaState)
    {
        HpBar tBar = (HpBar)Lua.tonetobject(luaState, 1);
        float tValue = (float)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, 2);
        // The number is converted to float and passed unchanged to HpBar.SetHpBar.
        tBar.SetHpBar(tValue);
        return 0;
    }

    /// <summary>
    /// 判断字符长度lua
    /// </summary>
    /// <returns></returns>
    public int StringLength(string msg)
    {
        // Counts UTF-16 code units of the .NET string, e.g. "abc" gives 3; a null msg throws
        // NullReferenceException.
        return msg.Length;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaStringLength(IntPtr luaState)
    {
        string tMsg = LuaDLL.lua_tostring(luaState, 1);
        LuaDLL.lua_pop(luaState, 1);

        // Same count as StringLength for a string coming from Lua, pushed back as a number.
        LuaDLL.lua_pushnumber(luaState, tMsg.Length);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaStringSub(IntPtr luaState)
    {
        string tMsg = LuaDLL.lua_tostring(luaState, 1);
        int tStart = (int)LuaDLL.lua_tonumber(luaState, 2);
        int tEnd = (int)LuaDLL.lua_tonumber(luaState, 3);
        LuaDLL.lua_pop(luaState, 3);
        // Substring takes a 0-based start and a length, so ("abcdef", 1, 3) returns "bcd". A range
        // past the end throws ArgumentOutOfRangeException.
        LuaDLL.lua_pushstring(luaState, tMsg.Substring(tStart,tEnd));
        return 1;
    }

 	/// <summary>
 	/// Builds an instance from a class name: optional conversion of args, type lookup by name, then
 	/// a constructor call chosen by the argument types. Any exception goes to the Lua function
 	/// ErrorLog and returns null.
 	/// </summary>
 	public object InitClass(string className, object[] args = null, object[] convertFuncs = null, object[] paramMods = null, string AssemblyName = null)
 	{
        try
        {
		    // Arguments are converted in place before the lookup, so the constructor is matched
		    // against converted types.
		    ConvertArgs(args, convertFuncs);
		    Type tType = FindType(className, AssemblyName);
		    object tObj = tType.InvokeMember(null, BindingFlags.CreateInstance, null, null, args);
		    // A destroyed or fake-null Unity object is returned as a real null, so Lua checks only
		    // for nil.
		    if(tObj != null && tObj.Equals(null)) return null;
		    return tObj;
        }
        catch (Exception e)
        {
            LuaFunction func = LuaManager.GetFunction("ErrorLog");
            LuaManager.CallFunction(func, "InitClass Error:" + className+"\n"+e.ToString());
            return null;
        }
 	}

	/// <summary>
	/// Invokes a public static method by name on the type found for className. Exceptions,
	/// including a lookup that found no type, are reported to ErrorLog and give null.
	/// </summary>
	public object RunStaticFunc(string className, string funcName, object[] args, object[] convertFuncs = null, object[] paramMods = null, string AssemblyName = null)
	{
		Type tType = FindType(className, AssemblyName);
		try
		{
			ConvertArgs(args, convertFuncs);
			// For parameters marked in paramMods, InvokeMember writes ref and out results back
			// into args, so the caller can read them after the call.
			object tObj = tType.InvokeMember(funcName, BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.Public, null, null, args, GetParameterModifier(paramMods), null, null);
			if(tObj != null && tObj.Equals(null)) return null;
			return tObj;
		}
		catch(Exception e)
		{
			LuaFunction func = LuaManager.GetFunction("ErrorLog");
			LuaManager.CallFunction(func, "RunStaticFunc Error:"+className + ' ' + funcName + "\n" + e.ToString());
			return null;
		}
	}

	/// <summary>
	/// Instance counterpart of RunStaticFunc: className only selects the Type to search, and target
	/// is the object the method runs on.
	/// </summary>
	public object RunFunc(string className, string funcName, object target, object[] args = null, object[] convertFuncs = null, object[] paramMods = null, string AssemblyName = null)
	{
		Type tType = FindType(className, AssemblyName);
		try
		{
			ConvertArgs(args, convertFuncs);
			// Unlike RunStaticFunc, the Public and Static flags are not passed here.
			object tObj = tType.InvokeMember(funcName, BindingFlags.InvokeMethod, null, target, args, GetParameterModifier(paramMods), null, null);
			if(tObj != null && tObj.Equals(null)) return null;
			return tObj;
		}
		catch(Exception e)
		{
			LuaFunction func = LuaManager.GetFunction("ErrorLog");
			LuaManager.CallFunction(func, "RunStaticFunc Error:"+className + ' ' + funcName + "\n" + e.ToString());
			return null;	
		}
	}

	/// <summary>
	/// Sets a static member only, because null is passed as the target. Errors and a missing member
	/// are reported to ErrorLog, not thrown.
	/// </summary>
	public void SetFieldOrProperty(Type type, string fieldName, object value, object[] convertFuncs = null)
	{
		try
		{
			object[] args = new object[] {value};
			ConvertArgs(args, convertFuncs);
			// A public field is looked up first; a property of the same name is used only when no
			// such field exists.
			FieldInfo fi = type.GetField(fieldName);
            if (fi != null && !fi.Equals(null))
            {
                fi.SetValue(null, args[0]);
                return;
            }
            PropertyInfo prop = type.GetProperty(fieldName);
			if(prop != null && !prop.Equals(null))
			{
				prop.SetValue(null, args[0], null);
				return;
			}
            // Reached when neither a field nor a property matched, e.g. a misspelled member name
            // or a private one.
            LuaFunction func = LuaManager.GetFunction("ErrorLog");
            LuaManager.CallFunction(func, "SetFieldOrProperty Error: field or property does not exist\n" + type.ToString() + ' ' + fieldName);
		}
		catch(Exception e)
		{
            LuaFunction func = LuaManager.GetFunction("ErrorLog");
            LuaManager.CallFunction(func, "SetFieldOrProperty Error: field or property does not exist\n" + type.ToString() + ' ' + fieldName + "\n" + e.ToString());
		}
	}

	/// <summary>
	/// convertFuncs holds (class name, static method name) pairs per argument. With args {a, b} and
	/// {"A", "f", "B", "g"}, a becomes A.f(a) and b becomes B.g(b).
	/// </summary>
	public void ConvertArgs(object[] args = null, object[] convertFuncs = null)
	{
		if(args!= null && convertFuncs != null)
		{
			for(int i = 0; i < args.Length; i ++)
			{
				// Arguments beyond the supplied pairs are left unchanged, so a shorter
				// convertFuncs converts only the leading arguments.
				if(convertFuncs.Length <= i * 2) continue;
				object[] tArgs = new object[]{args[i]};
				// Each converter runs through RunStaticFunc; if it fails, the error is logged and
				// the argument becomes null.
				args[i] = RunStaticFunc(convertFuncs[i * 2].ToString(), convertFuncs[i * 2 + 1].ToString(), tArgs);
			}
		}
	}

	/// <summary>
	/// Builds the single ParameterModifier that InvokeMember accepts, one flag per parameter:
	/// {false, true} marks only the second parameter as by-reference. A null input gives null,
	/// meaning no modifiers.
	/// </summary>
	public static ParameterModifier[] GetParameterModifier(object[] inOutParam)
	{
		ParameterModifier[] paramModifiers = null;
		if(inOutParam != null)
		{
			paramModifiers = new ParameterModifier[1];
			paramModifiers[0] = new ParameterModifier(inOutParam.Length);
			for(int i = 0; i < inOutParam.Length; i++)
			{
                // Only a boxed true sets the flag; other values, including the string "true",
                // leave that parameter by value.
                if (inOutParam[i].Equals(true))
                {
                    paramModifiers[0][i] = true;
                }
			}
		}
		return paramModifiers;
	}

	/// <summary>
	/// Without an assembly name, Type.GetType tries the given name first, then the UnityEngine
	/// assembly is searched. With an assembly name, only that assembly is searched. A name found
	/// nowhere returns null.
	/// </summary>
	public Type FindType(string className, string AssemblyName = null)
	{
		Type tType;
		if(AssemblyName == null)
		{
			tType = Type.GetType(className);
			// Type.GetType returns null rather than throwing when the name is not found, which
			// lets the fallback run.
			tType = tType == null ? UnityEngine.Types.GetType(className, "UnityEngine") : tType;
		}
		else
		{
			tType = UnityEngine.Types.GetType(className, AssemblyName);
		}
		return tType;
	
	} 

 
	/// <summary>
	/// Packs up to 18 optional arguments into an array of length count, taking obj1 into element 0
	/// and onward. Arguments past count are ignored: count 2 with three objects keeps only the
	/// first two.
	/// </summary>
	public object[] NewObjectArr(int count ,object obj1 = null, object obj2 = null, object obj3 = null, object obj4 = null, 
    object obj5 = null, object obj6 = null, object obj7 = null, object obj8 = null, object obj9 = null, object obj10 = null ,
    object obj11 = null, object obj12 = null, object obj13 = null, object obj14 = null ,object obj15 = null, object obj16 = null,
    object obj17 = null, object obj18 = null					
    )						
	{ 							
		// A negative count throws OverflowException when the array is created; zero gives an empty
		// array.
		object[] arr = new object[count]; 

		// When count is above 18, the slots from index 18 upward stay null.
		if(count >= 18)		
  			arr[17] = obj18;					
		if(count >= 17)					
  			arr[16] = obj17;					
		if(count >= 16)				
  			arr[15] = obj16;					
		if(count >= 15)				
  			arr[14] = obj15;					
		if(count >= 14)					
  			arr[13] = obj14;					
		if(count >= 13)					
  			arr[12] = obj13;					
		if(count >= 12)				
  			arr[11] = obj12;					
		if(count >= 11)				
  			arr[10] = obj11;					
		if(count >= 10)					
  			arr[9] = obj10;					
		if(count >= 9)					
  			arr[8] = obj9;					
		if(count >= 8)							
  			arr[7] = obj8;					
		if(count >= 7)				
  			arr[6] = obj7;					
		if(count >= 6)					
  			arr[5] = obj6;					
		if(count >= 5)					
  			arr[4] = obj5;					
		if(count >= 4)					
  			arr[3] = obj4;					
		if(count >= 3)					
  			arr[2] = obj3;					
		if(count >= 2)						
  			arr[1] = obj2;						
		    if(count >= 1)					
  			arr[0] = obj1;					
		return arr;									
	} 
}
