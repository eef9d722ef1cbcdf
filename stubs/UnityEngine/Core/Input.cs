// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity core): state set by StandIn.Host for each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Quote = 39,
        A = 97,
        C = 99,
        D = 100,
        L = 108,
        O = 111,
        R = 114,
        V = 118,
        X = 120,
        Z = 122,
        RightArrow = 275,
        LeftArrow = 276,
        F8 = 289,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly Queue<(Vector2 pos, bool down)> s_pointerQueue = new Queue<(Vector2, bool)>();
        static readonly Queue<KeyCode[]> s_keyQueue = new Queue<KeyCode[]>();
        static Vector2 s_pointer;
        static bool s_held, s_down, s_up;
        internal static Touch[] s_touches = new Touch[0];
        static HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get { return new Vector3(s_pointer.x, s_pointer.y, 0f); } }
        /// <summary>
        /// Always true here, whereas Unity reports whether a mouse is attached.
        /// </summary>
        public static bool mousePresent { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Only the button last set for the pointer reports anything, so two buttons are never held
        /// at once, unlike Unity, which tracks each button separately.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == PointerButton && s_held; }
        public static bool GetMouseButtonDown(int button) { return button == PointerButton && s_down; }
        public static bool GetMouseButtonUp(int button) { return button == PointerButton && s_up; }

        // The mouse button the pointer presses (0 left, 1 right); only the left one touches.
        internal static int PointerButton { get; set; }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }
        public static bool anyKeyDown { get { return s_keysDown.Count > 0 || s_down; } }

        static Vector2 s_lastSet;

        // The position last set by the host (used for clicks before the next frame applies it).
        internal static Vector2 Pointer { get { return s_pointerQueue.Count > 0 ? s_lastSet : s_pointer; } }

        internal static void QueuePointer(Vector2 pos, bool down)
        {
            s_pointerQueue.Enqueue((pos, down));
            s_lastSet = pos;
        }

        // keys[0] goes down this frame; the others are held with it.
        internal static void QueueKeys(KeyCode[] keys) { s_keyQueue.Enqueue(keys); }

        // Start of a frame: take the next queued pointer state and key press.
        internal static void BeginFrame()
        {
            (Vector2 pos, bool down) = s_pointerQueue.Count > 0 ? s_pointerQueue.Dequeue() : (s_pointer, s_held);
            s_down = down && !s_held;
            s_up = !down && s_held;
            // The left-button pointer also shows up as one touch; Unity on a desktop gives no
            // touches for the mouse.
            if (down && PointerButton == 0)
            {
                TouchPhase phase = s_down ? TouchPhase.Began : pos != s_pointer ? TouchPhase.Moved : TouchPhase.Stationary;
                s_touches = new[] { new Touch { phase = phase, position = pos } };
            }
            else
            {
                s_touches = s_up && PointerButton == 0 ? new[] { new Touch { phase = TouchPhase.Ended, position = pos } } : new Touch[0];
            }
            s_pointer = pos;
            s_held = down;

            HashSet<KeyCode> before = s_keys;
            KeyCode[] press = s_keyQueue.Count > 0 ? s_keyQueue.Dequeue() : new KeyCode[0];
            s_keys = new HashSet<KeyCode>(press);
            s_keysDown = new HashSet<KeyCode>();
            // Only keys[0] can report GetKeyDown, so a held key that was up before never reports
            // it, whereas Unity reports every newly pressed key.
            if (press.Length > 0 && !before.Contains(press[0]))
            {
                s_keysDown.Add(press[0]);
            }
            s_keysUp = new HashSet<KeyCode>(before);
            s_keysUp.ExceptWith(s_keys);
        }

        internal static void Clear()
        {
            s_pointerQueue.Clear();
            s_keyQueue.Clear();
            s_pointer = Vector2.zero;
            s_held = s_down = s_up = false;
            PointerButton = 0;
            s_touches = new Touch[0];
            s_keys = new HashSet<KeyCode>();
            s_keysDown = new HashSet<KeyCode>();
            s_keysUp = new HashSet<KeyCode>();
            multiTouchEnabled = true;
        }
    }
}
