// Stand-in for UnityEngine.Time (Unity core): fixed 1/30 s frames advanced by StandIn.Host.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 30f;
        internal static double s_time;

        /// <summary>
        /// Always 1/30 here; Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime { get { return Step; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float time { get { return (float)s_time; } }
        public static float fixedTime { get { return (float)s_time; } }
        public static float realtimeSinceStartup { get { return (float)s_time; } }
        public static int frameCount { get; internal set; }
    }
}
