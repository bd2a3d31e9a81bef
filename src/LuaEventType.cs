/*
 * Integer event codes passed to Lua, for example as the second argument to "AppearEvent", to say
 * which event occurred. Codes 5 to 23 share their names with Unity MonoBehaviour messages. The
 * numbering has gaps, and any code Lua compares against must keep its number. The fields are
 * static but neither const nor readonly, so run-time code could change them.
 */
using UnityEngine;

public class LuaEventType {
	public static int Complete 				= 1;
	public static int ConnectSuccess 		= 2;
	public static int ConnectFailure 		= 3;
	public static int ReciveData 			= 4;
    public static int Start                 = 5;
    public static int Update                = 6;
    public static int Awake                 = 7;
    public static int CancelInvoke  = 8;
    public static int FixedUpdate   = 9;
    public static int LateUpdate    = 10;
    public static int Reset = 11;
    public static int OnMouseDown   = 12;
    public static int OnMouseUp     = 13;
    public static int OnBecameVisible   = 14;
    public static int OnBecameInvisible     = 15;
    public static int OnEnable      = 16;
    public static int OnDisable     = 17;
    public static int OnDestroy     = 18;
    public static int OnPreCull     = 19;
    public static int OnPreRender   = 20;
    public static int OnPostRender  = 21;
    public static int OnRenderObject    = 22;
    public static int	OnWillRenderObject	=	23;
    public static int OnSink                = 24;
    public static int OnBulletOver          = 25;
    public static int Disconnect            = 30;
    public static int SDKInit                   = 56;       //SDK初始化
    public static int SDKLogin                  = 57;       //SDK登陆
    public static int SDKLoginOut               = 58;       //SDK登出
    public static int OnAnimationOver            = 65;
    public static int SDKChangeUser = 74; //sdk切换账号
    public static int SDKExitGame = 75; //SDK退出游戏通知
    public static int NotFile = 77;
    public static int AssetError = 79;
};
