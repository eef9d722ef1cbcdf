using UnityEngine;


namespace Sony
{
    /// <summary>
    /// Logging settings for this project.  Set in a list of toggles, and then the SonyLogSettings
    /// object automatically filters any messages sent to the SonyLog singleton to only fire for
    /// those that have been turned on in this class.
    /// </summary>
    public class SonyLogSettings : MonoBehaviour 
    {
        SonyLog logger;

        void Start()
        {
            logger = GetComponent<SonyLog>();

            logger.isLogSourceIgnored = ((source) =>
            {
                if (source.GetType() == typeof(Advertising)) { return !logger.logAdvertising; }
                if (source.GetType() == typeof(Analytics)) { return !logger.logAnalytics; }
                if (source.GetType() == typeof(GameConstants)) { return !logger.logGameConstants; }
                if (source.GetType() == typeof(IapVerification)) { return !logger.logIapVerification; }
                if (source.GetType() == typeof(IAM)) { return !logger.logLiveOps; }
                if (source.GetType() == typeof(SwrveMessageListener)) { return !logger.logLiveOps; }

                if (source.GetType() == typeof(SwrveButtonListener)) { return !logger.logLiveOps; }

                if (source.GetType() == typeof(SwrvePushNotificationListener)) { return !logger.logLiveOps; }

                if (source.GetType() == typeof(Deeplinks)) { return !logger.logLiveOps; }

                if (source.GetType() == typeof(LocalNotifications)) { return !logger.logLocalNotifications; }
                if (source.GetType() == typeof(TransactionalManager)) { return !logger.logTransNotifications; }
                if (source.GetType() == typeof(TransactionalNotification)) { return !logger.logTransNotifications; }


                // make sure at least a prefab is listed for our source, or print out a warning that it isnt accounted for
                if (source.GetType() != typeof(Advertising) &&
                    source.GetType() != typeof(Analytics) &&
                    source.GetType() != typeof(GameConstants) &&
                    source.GetType() != typeof(IapVerification) &&
                    source.GetType() != typeof(IAM) &&
                    source.GetType() != typeof(SwrveMessageListener) &&
                    source.GetType() != typeof(SwrveButtonListener) &&
                    source.GetType() != typeof(SwrvePushNotificationListener) &&
                    source.GetType() != typeof(Deeplinks) &&
                    source.GetType() != typeof(LocalNotifications) &&
                    source.GetType() != typeof(TransactionalNotification) &&
                    source.GetType() != typeof(TransactionalManager))
                {
                    SonyLog.Warning(this, "Unaccounted for type: " + source.GetType());
                }


                return false;
            });

            logger.isEditor = false;
        }
    }
}
