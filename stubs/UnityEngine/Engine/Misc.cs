// Stand-in for UnityEngine.GL, GUI (nothing drawn, buttons never pressed) and MissingReferenceException (Unity core).
using System;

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
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { }
    }

    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
