// Secrets and service ids of the game's outside services. None is kept in the code: each comes from an environment
// variable, and without one a local default is used (the game's server replacement listens on 127.0.0.1:8787).
using System;

namespace Sony
{
    public static class Keys
    {
        // Publisher backend (API Gateway in front of the player-data Lambdas): base URL and request-signing secret.
        public static string LAMBDA_INVOC_URL { get { return Setting("LANNODEX_LAMBDA_URL", "http://127.0.0.1:8787"); } }
        public static string LAMBDA_SEC_SIG { get { return Setting("LANNODEX_LAMBDA_SECRET", ""); } }

        // Swrve (live ops, remote constants, pushes).
        public static int SWRVE_APP_ID { get { return int.Parse(Setting("LANNODEX_SWRVE_APP_ID", "0")); } }
        public static string SWRVE_API_KEY { get { return Setting("LANNODEX_SWRVE_API_KEY", ""); } }
        public static string SWRVE_GCM_SENDER_ID { get { return Setting("LANNODEX_SWRVE_GCM_SENDER_ID", ""); } }
        public static string SWRVE_GCM_PUSH_TITLE { get { return Setting("LANNODEX_SWRVE_GCM_PUSH_TITLE", "Lannodex"); } }
        public static string SWRVE_ANDROID_NOTIF_CHANNEL { get { return Setting("LANNODEX_SWRVE_ANDROID_NOTIF_CHANNEL", "lannodex_default"); } }
        // The game's server's push endpoint, which holds Swrve's push key and through which one player's game sends a push
        // to a friend (TransactionalNotification).
        public static string SWRVE_PUSH_URL { get { return Setting("LANNODEX_SWRVE_PUSH_URL", LAMBDA_INVOC_URL.TrimEnd('/') + "/push"); } }

        // DeltaDNA analytics.
        public static string DDNA_ENV_KEY { get { return Setting("LANNODEX_DDNA_ENV_KEY", ""); } }
        public static string DDNA_COLLECT_URL { get { return Setting("LANNODEX_DDNA_COLLECT_URL", "http://127.0.0.1:8787/ddna/collect"); } }
        public static string DDNA_ENGAGE_URL { get { return Setting("LANNODEX_DDNA_ENGAGE_URL", "http://127.0.0.1:8787/ddna/engage"); } }

        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
