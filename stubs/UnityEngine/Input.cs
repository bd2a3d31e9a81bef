// Stand-in for the Unity engine: input state (set by the host and tests) and GUI events.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public sealed class Input
    {
        static readonly HashSet<int> buttons = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        /// <summary>
        /// mousePosition and touches can be set here, unlike Unity, where they are read-only and
        /// come from the devices.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetMouseButton(int button) => buttons.Contains(button);

        public static void SetMouseButton(int button, bool down)
        {
            if (down) buttons.Add(button); else buttons.Remove(button);
        }

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        public static void PressKey(KeyCode key) => keys.Add(key);

        internal static void EndFrame() => keys.Clear();

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            touches = new Touch[0];
            buttons.Clear();
            keys.Clear();
        }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public EventType type { get; set; }

        public static Event current { get; set; } = new Event { type = EventType.Repaint };
    }
}
