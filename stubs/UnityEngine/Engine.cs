// Stand-in for the Unity engine: the frame loop that sends messages, steps coroutines and loads levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        public static int FrameCount;
        public static Action<int> LevelLoader;
        public static bool QuitRequested;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static bool inFrame;
        static AsyncOperation levelOp;
        static int level, levelFrame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame()
        {
            // Time advances by a fixed 0.02 seconds per frame and has nothing to do with real
            // elapsed time, unlike Unity's Time.time.
            Time.time = FrameCount * FrameTime;
            FrameCount++;
            inFrame = true;
            try
            {
                foreach (var b in pendingStart.ToArray())
                {
                    if (b.destroyed) pendingStart.Remove(b);
                    else if (b.enabled && b.gameObject.activeInHierarchy)
                    {
                        pendingStart.Remove(b);
                        b.started = true;
                        Send(b, "Start");
                    }
                }
                Broadcast("Update");
                // FixedUpdate runs exactly once per frame, after Update, unlike Unity, which runs
                // it on its own fixed timestep before Update, zero or more times per frame.
                Broadcast("FixedUpdate");
                // OnGUI is sent once per frame and Event.current is left unchanged, unlike Unity,
                // which calls OnGUI several times per frame with separate Layout and Repaint
                // events.
                Broadcast("OnGUI");
                foreach (var c in routines.ToArray())
                    if (c.startFrame != FrameCount) c.Step();
                routines.RemoveAll(c => c.finished);
                while (pendingDestroy.Count > 0)
                {
                    var list = pendingDestroy.ToArray();
                    pendingDestroy.Clear();
                    foreach (var o in list) DestroyNow(o);
                }
                if (levelOp != null && levelFrame < FrameCount)
                {
                    var op = levelOp;
                    levelOp = null;
                    foreach (var g in objects.ToArray())
                        if (!g.destroyed && (object)g.transform.parent == null ) DestroyNow(g);
                    LevelLoader?.Invoke(level);
                    op.isDone = true;
                    op.progress = 1;
                }
            }
            finally
            {
                inFrame = false;
                Input.EndFrame();
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Reset()
        {
            objects.Clear();
            pendingStart.Clear();
            routines.Clear();
            pendingDestroy.Clear();
            levelOp = null;
            Application.handler = null;
            Time.time = 0;
            FrameCount = 0;
            QuitRequested = false;
            Input.Reset();
            Event.current = new Event { type = EventType.Repaint };
            GUI.shown.Clear();
        }

        internal static AsyncOperation LoadLevel(int index)
        {
            level = index;
            levelFrame = FrameCount;
            return levelOp = new AsyncOperation();
        }

        static void Broadcast(string message)
        {
            foreach (var g in objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour b && b.started && b.enabled && !b.destroyed && g.activeInHierarchy) Send(b, message);
        }

        internal static void Send(Component c, string message, object value = null)
        {
            if (!(c is MonoBehaviour b)) return;
            var m = Find(b.GetType(), message);
            if (m == null) return;
            try
            {
                var ps = m.GetParameters();
                object[] args = null;
                if (ps.Length > 0)
                {
                    var t = ps[0].ParameterType;
                    args = new[] { value == null || t.IsInstanceOfType(value) ? value : Convert.ChangeType(value, t) };
                }
                if (m.Invoke(b, args) is IEnumerator e) b.StartCoroutine(e);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name) { m = x; break; }
            return methods[(type, name)] = m;
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
        }

        internal static void Destroy(Object o)
        {
            if (!o.destroyed && !pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                bool active = g.activeInHierarchy;
                foreach (var c in g.components.ToArray()) Dispose(c, active);
                foreach (var t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
                g.transform.Attach(null);
                g.transform.destroyed = true;
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                Dispose(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Dispose(Component c, bool active)
        {
            if (c is Transform) return;
            if (active && c is Behaviour b && b.enabled) Send(c, "OnDisable");
            Send(c, "OnDestroy");
            c.destroyed = true;
        }
    }
}
