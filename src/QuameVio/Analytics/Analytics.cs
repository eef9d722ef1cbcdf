using System.Collections.Generic;

namespace QuameVio.Analytics
{
    // The frameworks' analytics entry (Localization reports the device culture through it on Android).
    public static class Analytics
    {
        public static void CrashResearch(Dictionary<string, object> payload)
        {
            // The payload is sent as is under the fixed event name crashResearch.
            Sony.Analytics.Custom_Event("crashResearch", payload);
        }
    }
}
