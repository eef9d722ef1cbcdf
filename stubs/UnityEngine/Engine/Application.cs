// Stand-in for UnityEngine.Application, SystemInfo, RemoteSettings, Caching, Handheld (Unity core): a fixed Android phone.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // Persistent data in StandIn.Host.DataPath; the build's files under <program folder>/Assets (the Editor's layout).
    public static class Application
    {
        public static event Action quitting;

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return "1.0.2"; } }
        public static string identifier { get { return "com.tictocgames.lannodex"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(StandIn.Host.DataPath);
                return StandIn.Host.DataPath;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Assets"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        /// <summary>
        /// Unity opens the URL in the browser or app that handles it; this stub only writes it to
        /// the log.
        /// </summary>
        public static void OpenURL(string url)
        {
            StandIn.Host.WriteLog("OpenURL: " + url);
        }

        /// <summary>
        /// Unity's Quit ends a running player; this stub logs, sets StandIn.Host.QuitCalled and
        /// raises quitting, but does not end the process itself.
        /// </summary>
        public static void Quit()
        {
            StandIn.Host.WriteLog("Application.Quit");
            StandIn.Host.QuitCalled = true;
            quitting?.Invoke();
        }
    }

    public static class SystemInfo
    {
        // Stable for one data folder on one machine: a fresh data folder is a fresh device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + StandIn.Host.DataPath));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return "StandIn Phone"; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28 (stand-in)"; } }
        public static int systemMemorySize { get { return 4096; } }
    }

    // Unity Analytics remote settings: none are set.
    public static class RemoteSettings
    {
        public static bool HasKey(string key) { return false; }
        public static int GetInt(string key) { return 0; }
        public static int GetInt(string key, int defaultValue) { return defaultValue; }
        public static string GetString(string key) { return ""; }
        public static string GetString(string key, string defaultValue) { return defaultValue; }
    }

    public static class Caching
    {
        /// <summary>
        /// Returns true without removing anything, where Unity's deletes the cached AssetBundles.
        /// </summary>
        public static bool CleanCache()
        {
            return true;
        }
    }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
        {
        }
    }
}
