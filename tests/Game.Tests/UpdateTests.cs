// The update on start (scene 0, LoginManager) on the frame loop against the update-server stand-in on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the startup update from a LoginManager on the engine frame loop. HTTP requests are routed
/// through http_proxy to an UpdateServer on loopback, which serves a version list and packages and
/// collects crash reports. Each test gets a new folder, and its console output is captured in
/// screen, where the login screen's text is checked. Dispose restores the console, the proxy
/// variable, Config.Version and the level loader, and stops any server, so no test leaks state into
/// the next.
/// </summary>
public class UpdateTests : IDisposable
{
    const string Pc = "/pc/version/", New = Pc + "1.2.1.7.bytes";
    static readonly byte[] List = Encoding.UTF8.GetBytes("1.2.1.6|1\n1.2.1.7|1");
    readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
    readonly TextWriter stdout = Console.Out;
    readonly StringWriter screen = new StringWriter();
    UpdateServer server;

    public UpdateTests()
    {
        TestGame.NewFolder();
        // With the proxy cleared, a test that never starts a server reaches none, which the
        // failure test relies on for its connection message.
        Environment.SetEnvironmentVariable("http_proxy", null);
        Console.SetOut(screen);
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Environment.SetEnvironmentVariable("http_proxy", proxy);
        server?.Stop();
        Config.Version = "1.2.1.6";
        Engine.LevelLoader = null;
    }

    /// <summary>Scene 0 as the example host builds it, against a server with these files (null: no http_proxy).</summary>
    void Login(Dictionary<string, byte[]> files)
    {
        if (files != null)
        {
            server = new UpdateServer(files);
            // Port 0 lets the server pick a free port, read back through server.Port.
            server.Start(0);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
        }
        new GameObject("LoginManager").AddComponent<LoginManager>().bg = new Texture2D(456, 305);
    }

    [Theory]
    [InlineData("")]
    [InlineData("\n")]
    public void UpdateDownloadsThePackageAndStartsItsScripts(string listEnd)
    {
        byte[][] b = TestGame.Pack(("LuaScript.init", TestGame.Prelude + "updated = 'yes'"));
        // Loading level 1 creates a LuaManager, whose startup the test waits for through IsInit;
        // the flag and function list are reset first so an earlier test's run can't satisfy the
        // wait.
        Engine.LevelLoader = level => { if (level == 1) new GameObject("LuaManager").AddComponent<LuaManager>(); };
        LuaManager.IsInit = false;
        LuaManager.mLuaFunctionList.Clear();
        Login(new Dictionary<string, byte[]> { [Pc + "version.bytes"] = List.Concat(Encoding.UTF8.GetBytes(listEnd)).ToArray(), [New] = Bundles.Package(("", "11", b[0]), ("", "22", b[1])) });

        Assert.True(TestGame.FramesUntil(() => LuaManager.IsInit));
        Assert.Equal("yes", TestGame.Lua("updated"));
        Assert.Equal(b[0], File.ReadAllBytes("res/11"));
        Assert.Equal(b[1], File.ReadAllBytes("res/22"));
        Assert.Equal("11\n22\n", File.ReadAllText("res/newResList"));
        // data/version holds the new version and then the base it was built on.
        Assert.Equal("1.2.1.7\n1.2.1.6", File.ReadAllText("data/version"));
        Assert.Equal("1.2.1.7", Config.Version);
        string shown = screen.ToString();
        Assert.Contains("正在检测版本", shown);
        Assert.Contains("正在更新1.2.1.7版本:", shown);
        Assert.Contains("正在加载资源:", shown);
    }

    [Theory]
    [InlineData("1.2.1.6", true)]
    [InlineData("1.0.0.0", false)]
    public void InstalledVersionOfAnotherBaseWipesResElseIsTaken(string baseVersion, bool same)
    {
        Directory.CreateDirectory("res");
        Directory.CreateDirectory("data");
        File.WriteAllText("res/11", "old");
        File.WriteAllText("data/version", "1.2.1.7\n" + baseVersion);
        // No server is set up, and one frame is enough for the check to act.
        Login(null);
        Engine.Frame();
        Assert.Equal(same, File.Exists("res/11"));
        Assert.Equal(same, File.Exists("data/version"));
        Assert.Equal(same ? "1.2.1.7" : "1.2.1.6", Config.Version);
    }

    class Thrower : MonoBehaviour
    {
        /// <summary>
        /// The message changes every second frame, so each text is thrown twice and 20 frames yield
        /// more distinct messages than the five that may be posted.
        /// </summary>
        void Update() => throw new InvalidOperationException("boom " + Engine.FrameCount / 2);
    }

    [Fact]
    public void ExceptionsArePostedOncePerMessageFiveAtMost()
    {
        Login(new Dictionary<string, byte[]>());
        new GameObject("Thrower").AddComponent<Thrower>();
        Engine.Run(20);
        Assert.True(TestGame.FramesUntil(() => server.CrashReports.Length >= 5));
        // The pause gives any further posts time to arrive before the count is checked to be
        // exactly five.
        Thread.Sleep(300);
        string[] reports = server.CrashReports;
        Assert.Equal(5, reports.Distinct().Count());
        Assert.Equal(5, reports.Length);
        Assert.All(reports, r => Assert.StartsWith("InvalidOperationException: boom ", r));
    }

    const string Failed = "更新失败,请重新开启游戏,错误值:";

    [Theory]
    [InlineData(null, "无法连至服务器,请检查网络设置")]
    [InlineData("", Failed + "10000")]
    [InlineData("404", Failed + "10001")]
    [InlineData("short", Failed + "10002")]
    [InlineData("../out", Failed + "10002")]
    [InlineData("../x", Failed + "10002")]
    public void FailureShowsItsMessageAndEscapeQuits(string setup, string message)
    {
        // An empty list fails with 10000 and a list whose package is absent fails with 10001; the
        // 900-byte package and both entries whose paths contain '..' fail with 10002.
        var files = new Dictionary<string, byte[]> { [Pc + "version.bytes"] = setup == "" ? new byte[0] : List };
        if (setup == "short")
            files[New] = Bundles.Package(("", "11", new byte[900]));
        else if (setup == "../out")
            files[New] = Bundles.Package((setup, "x", new byte[1000]));
        else if (setup == "../x")
            files[New] = Bundles.Package(("", setup, new byte[1000]));
        // A null setup leaves http_proxy unset, so no server answers and the connection message
        // shows.
        Login(setup == null ? null : files);

        Assert.True(TestGame.FramesUntil(() => screen.ToString().Contains(message)));
        // No entry may be written outside res, either under its plain name or under its '..' path.
        Assert.False(File.Exists("x") || File.Exists("out/x"));
        // Quit is requested only after Escape is pressed and a frame runs.
        Assert.False(Engine.QuitRequested);
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.True(Engine.QuitRequested);
    }
}
