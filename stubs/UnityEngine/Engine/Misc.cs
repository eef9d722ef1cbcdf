// Stand-in for UnityEngine.GL, GUI (immediate-mode controls: nothing drawn, each frame's controls kept for the host's
// `screen`; a button is pressed when the left mouse button is released over it) and MissingReferenceException (Unity core).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }

    public static class GUI
    {
        // The controls OnGUI made this frame: kind, rectangle (GUI pixels, y down from the top) and text.
        internal static readonly List<(string kind, Rect position, string text)> s_controls = new List<(string, Rect, string)>();

        public static bool Button(Rect position, string text)
        {
            s_controls.Add(("button", position, text));
            Vector3 mouse = Input.mousePosition;
            return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }

        public static void Label(Rect position, string text) { s_controls.Add(("label", position, text)); }
    }

    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
