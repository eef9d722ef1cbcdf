// Stand-in for UnityEngine.Debug (Unity core): log lines go through StandIn.Host.WriteLog; drawing is a no-op.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // This player is a release build.
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { StandIn.Host.WriteLog(Text(message)); }
        /// <summary>
        /// The context object is dropped, where Unity uses it to point at the object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { StandIn.Host.WriteLog("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { StandIn.Host.WriteLog("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { StandIn.Host.WriteLog("Error: " + exception); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
