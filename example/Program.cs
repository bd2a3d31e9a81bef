// Example host: does the Unity engine's part for the stand-in. Scene 0 is a GameObject with
// LoginManager; when level 1 is asked for, level 1 is a GameObject with LuaManager. It runs frames
// until Application.Quit is called or for the number of frames given on its command line.
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
        Engine.LevelLoader = level =>
        {
            if (level == 1)
                new GameObject("LuaManager").AddComponent<LuaManager>();
        };
        new GameObject("LoginManager").AddComponent<LoginManager>().bg = new Texture2D(456, 305);
        for (int i = 0; i < frames && !Engine.QuitRequested; i++)
        {
            Engine.Frame();
            Thread.Sleep((int)(Engine.FrameTime * 1000));
        }
    }
}
