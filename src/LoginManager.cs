/*
 * Runs the startup update. It picks local folders and the server base address per platform, and
 * discards downloaded resources whose recorded base version no longer matches. It then fetches the
 * server's version list and downloads every required package listed after the locally recorded
 * version. Each package is unpacked into the resource folder and its file paths are appended to a
 * list file. The version file is rewritten after each package, so an interrupted update resumes at
 * the next one. The state field and the error string drive the OnGUI text, and once every package
 * is saved the next scene is loaded asynchronously.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class LoginManager : MonoBehaviour
{
    //初始状态
    int state = 0;
	//异常提示
	string error;
	/// <summary>
	/// Flag value in the second field of a version-list line that marks a package as one to
	/// download.
	/// </summary>
	private const string MustLoad = "1";
	AsyncOperation asyncOperation;
    public Texture2D bg;
    /// <summary>
    /// Package names to download, in version-list order. CurrentLoadIndex points at the one in
    /// progress and VersionWWW is its request; OnGUI reads both for the progress label.
    /// </summary>
    List<string> needLoadList;
    WWW VersionWWW;
    int CurrentLoadIndex;
    public GUIStyle guiStyle1=new GUIStyle();
    public GUIStyle guiStyle2=new GUIStyle();
    void Start()
    {
        // Registered first, so errors raised during the rest of startup reach the error collector.
        Application.RegisterLogCallback(LogCallback);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Android and iOS write under persistentDataPath; other platforms use folders relative to
        // the working directory.
        if (Application.platform == RuntimePlatform.Android)
        {
            UCGameSdk.setOrientation(1);
            UCGameSdk.initSDK(UCConfig.debugMode, 2, UCConfig.cpid, UCConfig.gameid, UCConfig.serverid, UCConfig.servername, true, false);
            Config.ResPath = Application.persistentDataPath + "/res/";
            Config.DataPath = Application.persistentDataPath + "/data/";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Config.ResPath = Application.persistentDataPath + "/res/";
            Config.DataPath = Application.persistentDataPath + "/data/";
            Config.ResUrl = "http://203.0.113.10/ios/version/";
        }
        else
        {
            Config.ResPath =  "res/";
            Config.DataPath = "data/";
            Config.ResUrl = "http://203.0.113.10/pc/version/";

        }

		// The version file holds the installed package version on its first line and the base
		// version it was built against on its second (see SaveVersion). A missing second line or a
		// different base version makes every downloaded resource invalid. In that case the folder
		// and the file are removed, and Config.Version is not taken from disk.
		if(File.Exists(Config.DataPath + "version"))
        {
			string[] info = File.ReadAllLines(Config.DataPath + "version");
            if (info.Length < 2 || info[1] != Config.BaseVersion)
            {
				if(Directory.Exists(Config.ResPath))
                {
					Directory.Delete(Config.ResPath, true);
                }
				File.Delete(Config.DataPath + "version");
            }
            else
            {
                Config.Version = info[0];
            }
        }
        guiStyle1.normal.textColor = Color.black;
        guiStyle1.fontSize = 30;
        guiStyle1.alignment = TextAnchor.MiddleCenter;
        guiStyle2.normal.textColor = Color.white;
        guiStyle2.fontSize = 30;
        guiStyle2.alignment = TextAnchor.MiddleCenter;

        // Started only after the paths and Config.Version are settled, since LoadVersion reads
        // both.
        StartCoroutine(LoadVersion());
    }
    /// <summary>
    /// Error messages already seen, so each distinct message is sent at most once.
    /// </summary>
    Dictionary<string, bool> logs = new Dictionary<string, bool>();
    /// <summary>
    /// Number of distinct error messages seen; only the first five are posted.
    /// </summary>
    int count = 0;
    /// <summary>
    /// 用于崩溃收集
    /// </summary>
    void LogCallback(string info, string stackTrace, LogType type)
    {
		// Only errors and exceptions are reported, and the request is fired without waiting for
		// its result. Example: the same exception logged ten times is sent once, while a sixth
		// different error is counted but not posted.
		if (type == LogType.Error || type == LogType.Exception)
		{
			bool has = false;
			logs.TryGetValue(info, out has);
			if (has) return;
			logs[info] = true;
			count++;
			if (count> 5) return;
			WWWForm form = new WWWForm();

			form.AddField("errorInfo", info + "\n" + stackTrace);
			new WWW("http://203.0.113.10/errorCollect.php", form);
		}

    }

    IEnumerator LoadVersion()
    {
        int loadStart = 0;
        //检查版本
        WWW www = new WWW(Config.ResUrl + "version.bytes");
        yield return www;
        if (www.error != null)
        {
			error = "无法连至服务器,请检查网络设置";
            yield break;
        }
		
        string body = Encoding.UTF8.GetString(www.bytes);
        //检查版本
        if (string.IsNullOrEmpty(body))
        {
			error = "更新失败,请重新开启游戏,错误值:10000";
            yield break;
        }
		
        // Each line is a package name, optionally followed by '|' and a flag. Carriage returns are
        // stripped, so lists with CRLF endings split the same way.
        body = body.Replace("\r", string.Empty);
        string[] versions = body.Split("\n".ToCharArray());
        int start = -1;
        int baseStart = -1;
        int end = versions.Length;
        // The scan stops at the installed version, so baseStart only records a base-version line
        // that comes before it.
        for (int i = 0; i < end; i++)
        {
            string[] info = versions[i].Split("|".ToCharArray());

            if (info[0] == Config.Version)
            {
                start = i;
                break;
            }
            if (info[0] == Config.BaseVersion)
            {
                baseStart = i;
            }
        }
        // Download starts just after the installed version if it is listed, else just after the
        // base version with the old resources wiped, else at line zero. Example: with lines 'a|1',
        // 'b|0', 'c|1' and installed version 'a', start is 0 and loadStart is 1. Only 'c' is
        // queued, because 'b' lacks the must-load flag.
        if (start != -1)
        {
            loadStart = start + 1;
        }
        else if (baseStart != -1)
        {
            loadStart = baseStart + 1;
			if (Directory.Exists(Config.ResPath))
			{
				Directory.Delete(Config.ResPath, true);
			}
        }
        needLoadList = new List<string>();
        for (int i = loadStart ; i < end && Config.platform != null; i++)
		{
			string[] info2 = versions[i].Split("|".ToCharArray());
			if (info2.Length > 1 && info2 [1].Equals (MustLoad))
				needLoadList.Add (info2 [0]);
		}
        www.Dispose();
        // Set only after needLoadList exists, since OnGUI indexes it in this state.
        state = 1;
		Directory.CreateDirectory(Config.DataPath);
		Directory.CreateDirectory(Config.ResPath);
    

		using FileStream newResListStream = File.Open(Config.ResPath + "newResList", FileMode.Append);


        // Packages are fetched one at a time. CurrentLoadIndex is a field so that OnGUI can show
        // which package is in progress.
        for (CurrentLoadIndex = 0; CurrentLoadIndex < needLoadList.Count; CurrentLoadIndex++)
        {
            
            //下载更新资源
            string url = Config.ResUrl + needLoadList[CurrentLoadIndex] + ".bytes";


            VersionWWW = new WWW(url);
            yield return VersionWWW;

            try
            {
                if (VersionWWW.error != null)
                {
                    error = "更新失败,请重新开启游戏,错误值:10001";
                    yield break;
                }
				var bytes = VersionWWW.bytes;
				int offset = 0;
				int length = bytes.Length;
				// A package shorter than 1000 bytes is treated as a failed download.
				if (length < 1000)
				{
					error = "更新失败,请重新开启游戏,错误值:10002";
				    yield break;
				}
				// The package body is a sequence of entries: a 32-bit name length, the UTF-8 file
				// name, a 32-bit folder length, the UTF-8 folder relative to ResPath, a 32-bit
				// content size, then the content bytes. BitConverter reads the lengths in the
				// machine's byte order.
				while (length > offset)
				{
					int fileNameSize = BitConverter.ToInt32(bytes, offset);
					offset += 4;
					string fileName = Encoding.UTF8.GetString(bytes, offset, fileNameSize);
					offset += fileNameSize;
                    
					int pathSize = BitConverter.ToInt32(bytes, offset);
					offset += 4;
					string path = Encoding.UTF8.GetString(bytes, offset, pathSize);
					offset += pathSize;
					int fileSize = BitConverter.ToInt32(bytes, offset);
					offset += 4;
					// Both the folder and the full file path must resolve inside ResPath. An entry
					// that climbs out with '..' aborts the update before anything is created for
					// it.
					if (!IsInsideFolder(Config.ResPath, Config.ResPath + path) ||
						!IsInsideFolder(Config.ResPath, Config.ResPath + path + "/" + fileName))
					{
						error = "更新失败,请重新开启游戏,错误值:10002";
						yield break;
					}
					Directory.CreateDirectory(Config.ResPath + path);
					string resPath;
                    
					// Each saved file's path relative to ResPath is appended as one line to
					// newResList. The list is opened in append mode, so it keeps lines from
					// earlier runs.
					if (path.Length > 0)
						resPath = path + "/" + fileName + "\n";
					else
						resPath = fileName + "\n";
					
					byte[] resBytes = Encoding.UTF8.GetBytes(resPath);
					newResListStream.Write(resBytes, 0, resBytes.Length);
					//保存文件
					using FileStream fileStream = new FileStream(Config.ResPath + path + "/" + fileName, FileMode.Create);
					fileStream.Write(bytes, offset, fileSize);
					fileStream.Close();
                    
					// Skips past the content to the next entry's name length.
					offset += fileSize;
				}

				// Recorded only after the whole package is written. A failure midway therefore
				// leaves the previous version in place, and the package is downloaded again next
				// time.
				SaveVersion(needLoadList [CurrentLoadIndex]);
				VersionWWW.Dispose();
            }
            catch (Exception e)
            {
                // Any exception while unpacking, such as an entry running past the end of the
                // bytes or a failed disk write, is reported through the error collector and shown
                // as a save failure.
                LogCallback(e.ToString(), e.StackTrace, LogType.Error);
                error = "资源保存失败,请确保存储空间足够、开启访问/修改的权限";
                yield break;
			}
        }
		newResListStream.Close();
		state = 2;
        // Scene 1 is loaded only after every package is saved; OnGUI then shows the load progress.
        asyncOperation = Application.LoadLevelAsync(1);
    }

    private static bool IsInsideFolder(string baseFolder, string target)
    {
        char sep = System.IO.Path.DirectorySeparatorChar;
        char alt = System.IO.Path.AltDirectorySeparatorChar;
        // Both paths are resolved to absolute form and given one trailing separator, so a sibling
        // such as 'res2' does not pass for 'res'. Example: root '/game/res/' with target
        // 'res/../x' resolves to '/game/x/' and fails, while the root itself passes.
        string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(sep, alt) + sep;
        string full = System.IO.Path.GetFullPath(target).TrimEnd(sep, alt) + sep;
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    void SaveVersion(string version)
    {

        // Written in the two-line layout that Start reads back: package version, then base
        // version.
        byte[] versionBt = Encoding.UTF8.GetBytes(version + "\n" + Config.BaseVersion);
		FileStream versionStream = new FileStream(Config.DataPath + "version", FileMode.Create);
        versionStream.Write(versionBt, 0, versionBt.Length);
        versionStream.Close();

        Config.Version = version;

    }

    void OnGUI()
    {
        // The background is a fixed 456 by 305 image centred on screen.
        GUI.DrawTexture(new Rect((Screen.width - 456) / 2, (Screen.height - 305) / 2, 456, 305), bg);

        // Once an error is set it replaces all progress text, and Escape quits, since the update
        // cannot continue.
        if (error != null)
        {
			GUI.Label(new Rect(0, Screen.height - 30, Screen.width, 0), error, guiStyle2);

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
            return;
        }
		if (state == 0)
		{
			GUI.Label(new Rect(0, Screen.height - 30, Screen.width, 0), "正在检测版本", guiStyle2);
		}
		else if (state == 1)
		{
			string info = "正在更新" + needLoadList[CurrentLoadIndex] + "版本:" + (int)(VersionWWW.progress * 100f) + "%";
			GUI.Label(new Rect(Screen.width / 2 - 120, Screen.height - 30, 240, 0), info, guiStyle2);
		}
        else if (asyncOperation != null)
        {
			GUI.Label(new Rect(Screen.width / 2 - 120, Screen.height - 30, 240, 0), "正在加载资源:" + (int)(asyncOperation.progress * 100f) + "%", guiStyle2);
        }
	}
}
