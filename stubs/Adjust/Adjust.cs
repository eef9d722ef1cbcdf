// Stand-in for the Adjust SDK (com.adjust.sdk: Adjust, AdjustEvent): enabled at once, fixed stand-in ids, tracked events printed.
using System;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        internal readonly string eventToken;

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }
    }

    public static class Adjust
    {
        public static bool isEnabled()
        {
            return true;
        }

        public static string getAdid()
        {
            return "standin-adjust-adid";
        }

        // The Google advertising id arrives the next frame, as from the Play services call.
        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
            StandIn.Later.Call(() => onDeviceIdsRead("standin-google-ad-id"));
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            StandIn.Host.WriteLog("[Adjust] event " + adjustEvent.eventToken);
        }
    }
}
