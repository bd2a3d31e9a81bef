// Starts the game's scripts the way level 1 does: a LuaScript.init of the test's own, packed into
// the bundles 11 and 22 under res/ of a fresh working folder, then LuaManager on the frame loop.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestGame
{
    /// <summary>Put before each test's script: records the events and errors the game hands to Lua.</summary>
    public const string Prelude = @"
rec = { events = {}, errors = {} }
function AppearEvent(obj, code, ...)
	table.insert(rec.events, { obj = obj, code = code, arg = ... })
end
function ErrorLog(err, traceBack)
	table.insert(rec.errors, tostring(err) .. '\n' .. tostring(traceBack))
end
function OnGUI() end
";

    /// <summary>A fresh working folder, made the current one.</summary>
    public static string NewFolder()
    {
        Engine.Reset();
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        return dir;
    }

    /// <summary>Writes Lua modules ("LuaScript.init" = text) into a folder and packs them into 11 and 22.</summary>
    public static byte[][] Pack(params (string name, string lua)[] modules)
    {
        string scripts = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "scripts-" + Guid.NewGuid().ToString("N"));
        foreach (var m in modules)
        {
            string file = System.IO.Path.Combine(scripts, m.name.Replace('.', '/') + ".lua");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, m.lua);
        }
        return Bundles.Pack(scripts);
    }

    /// <summary>Starts level 1 on res/11 and res/22 packed from the prelude plus init, and other modules.</summary>
    public static void Start(string init, params (string name, string lua)[] modules)
    {
        NewFolder();
        byte[][] b = Pack(modules.Length == 0 ? new[] { ("LuaScript.init", Prelude + init) }
            : Append(modules, ("LuaScript.init", Prelude + init)));
        Config.ResPath = "res/";
        Directory.CreateDirectory("res");
        File.WriteAllBytes("res/11", b[0]);
        File.WriteAllBytes("res/22", b[1]);
        StartLevel1();
    }

    public static void StartLevel1()
    {
        LuaManager.IsInit = false;
        LuaManager.mLuaFunctionList.Clear();
        new GameObject("LuaManager").AddComponent<LuaManager>();
        Assert.True(FramesUntil(() => LuaManager.IsInit));
    }

    static (string, string)[] Append((string, string)[] list, (string, string) item)
    {
        var all = new (string, string)[list.Length + 1];
        list.CopyTo(all, 0);
        all[list.Length] = item;
        return all;
    }

    /// <summary>The value of a Lua expression in the game's Lua state.</summary>
    public static object Lua(string expression)
    {
        object[] r = LuaManager.mLua.DoString("return " + expression);
        return r.Length > 0 ? r[0] : null;
    }

    /// <summary>Runs frames, with a short pause each, until the condition holds or ten seconds pass.</summary>
    public static bool FramesUntil(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(5);
        }
        return condition();
    }
}
