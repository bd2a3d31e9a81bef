// Stand-in for the Unity engine: application, screen, time and logging.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback handler;

        public static void RegisterLogCallback(LogCallback handler) => Application.handler = handler;

        /// <summary>
        /// Always reports LinuxPlayer in this stub, unlike Unity, which reports the platform it is
        /// actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Returns the current working directory here, unlike Unity, which gives a per-application
        /// persistent storage folder.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();

        public static AsyncOperation LoadLevelAsync(int index) => Engine.LoadLevel(index);

        public static void Quit() => Engine.QuitRequested = true;

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (handler == null)
            {
                if (type == LogType.Exception || type == LogType.Error) Console.Error.WriteLine(condition + "\n" + stackTrace);
                return;
            }
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// The screen starts at 960 by 640 and can be set, unlike Unity, where Screen.width and
        /// height report the real display and have no setter.
        /// </summary>
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 640;
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Time
    {
        public static float time { get; internal set; }
    }

    public sealed class Debug
    {
        public static void Log(object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(text);
            Application.Log(text, "", LogType.Log);
        }
    }
}
