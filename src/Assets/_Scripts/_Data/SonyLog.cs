// The Sony SDK wrappers' logger: one component on the SonyInitializer object; SonyLogSettings decides which sources are muted.
using System;
using UnityEngine;

namespace Sony
{
    public class SonyLog : MonoBehaviour
    {
        private static SonyLog instance;

        // Per-area toggles, read by SonyLogSettings.
        public bool logAdvertising = true;
        public bool logAnalytics = true;
        public bool logGameConstants = true;
        public bool logIapVerification = true;
        public bool logLiveOps = true;
        public bool logLocalNotifications = true;
        public bool logTransNotifications = true;

        /// While true (in the Editor) every source is logged; otherwise isLogSourceIgnored filters Log and Warning.
        public bool isEditor = true;

        /// Returns true for a source whose Log and Warning messages are muted.
        public Func<object, bool> isLogSourceIgnored;

        public void Init()
        {
            instance = this;
        }

        public static void Log(object source, string message)
        {
            if (IsIgnored(source))
            {
                return;
            }
            Debug.Log(Format(source, message));
        }

        public static void Warning(object source, string message)
        {
            if (IsIgnored(source))
            {
                return;
            }
            Debug.LogWarning(Format(source, message));
        }

        public static void Error(object source, string message)
        {
            Debug.LogError(Format(source, message));
        }

        private static bool IsIgnored(object source)
        {
            if (instance == null || instance.isEditor || source == null || instance.isLogSourceIgnored == null)
            {
                return false;
            }
            return instance.isLogSourceIgnored(source);
        }

        private static string Format(object source, string message)
        {
            string sourceName = source == null ? "Sony" : source.GetType().Name;
            return "[" + sourceName + "] " + message;
        }
    }
}
