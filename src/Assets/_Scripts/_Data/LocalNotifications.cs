// Sony.LocalNotifications: the device's local-notification service is not here (a plain stand-in for the phone's
// scheduler): Init only reports that reminders are ready, as SonyInitializer expects.
using UnityEngine;

namespace Sony
{
    public class LocalNotifications : MonoBehaviour
    {
        public void Init()
        {
            SonyLog.Log(this, "Local notifications initialized (no device scheduler here).");
        }
    }
}
