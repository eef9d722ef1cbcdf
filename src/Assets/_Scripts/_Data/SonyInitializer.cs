using UnityEngine;

using System;
using System.Collections;

namespace Sony
{
    public class SonyInitializer : MonoBehaviour
    {
        static SonyInitializer instance;

        static Action resourcesUpdatedCallback;

        void Awake()
        {
            // This keeps a single initializer across scene loads. A duplicate is destroyed before
            // it can run the Init calls a second time.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            // Order matters here. Analytics.Init logs through SonyLog, so SonyLog is initialized
            // first.
            GetComponent<SonyLog>().Init();     //log
            GetComponent<GameConstants>().Init(); //gameConstants
            GetComponent<Analytics>().Init();   //analytics

            GetComponent<Advertising>().Init(); //advertising
            GetComponent<SonyUtility>().Init(); //utility
            GetComponent<Deeplinks>().Init(); //deeplinks
            GetComponent<IapVerification>().Init(); //iapverification
            GetComponent<IAM>().Init(); //IAM

            GetComponent<LocalNotifications>().Init();
            InitSwrve();
        }


        void InitSwrve()
        {
            SwrveComponent swrveComp = GetComponentInChildren<SwrveComponent>();
            
            // These *have* to be set to empty strings, otherwise the SDK will try and sync settings before we can give it resources, which will result in VERY
            //                 annoying logoscreen lag.
            swrveComp.Config.EventsServer       = string.Empty;
            swrveComp.Config.ContentServer      = string.Empty;
            swrveComp.Config.AppStore           = string.Empty; // amazon users will probably want to change this to "amazon"
            swrveComp.Config.UserId = SystemInfo.deviceUniqueIdentifier;

            // add swrve info for androidNotifications
            swrveComp.Config.GCMSenderId = Keys.SWRVE_GCM_SENDER_ID;
            swrveComp.Config.GCMPushNotificationTitle = Keys.SWRVE_GCM_PUSH_TITLE;
            swrveComp.Config.PushNotificationEnabled = true;     // if this isnt on, notifications wont request permissions from the user (see GetNotificationPermission.cs)

            // assign default android notification channel for swrve to use: MUST be assigned or notifications will crash
            swrveComp.Config.DefaultAndroidChannel = new SwrveUnity.AndroidChannel(
                Keys.SWRVE_ANDROID_NOTIF_CHANNEL,
                Keys.SWRVE_ANDROID_NOTIF_CHANNEL,
                SwrveUnity.AndroidChannel.ImportanceLevel.Default
                );

            // set log levels: only logs the minimum selected level and above.
            SwrveLog.Level = SwrveLog.LogLevel.Error; 


            // initialize the swrve SDK
            try
            {
                // If the init throws IOException, the method returns early, so the resource
                // callback and the message and push listeners are never attached.
                swrveComp.Init(Keys.SWRVE_APP_ID, Keys.SWRVE_API_KEY);
            }
            catch (System.IO.IOException)
            {
                LogIt.Error(this, "Swrve failed to initialize. Disk full.");

                // if the sdk init fails, it is most likely because there is no space left on the device. 
                return;
            }



            // --------- Setup ResourcesUpdatedCallback to wait for qa user welcome message AND GameConstants to update  ------------ //

            // We overwrote whatever Swrve wanted to do with ResourcesUpdatedCallback
            // But we can apply delegate combining pattern to achieve the same result. 
                        
            Action prevCallback = swrveComp.SDK.ResourcesUpdatedCallback;

            // The static field survives scene reloads and is assigned only once. Combining it with
            // prevCallback keeps whatever Swrve had already set, and a null prevCallback leaves
            // just this one.
            if (resourcesUpdatedCallback == null)
                resourcesUpdatedCallback = GameConstants.OnSwrveResourcesUpdated;

            swrveComp.SDK.ResourcesUpdatedCallback = prevCallback + resourcesUpdatedCallback;           



            // setup listeners for swrve campaign messages and notificaitons:

            // pay attention to swrve in-game-messages
            swrveComp.SDK.GlobalMessageListener = new SwrveMessageListener();

            // pay attention to when users have tapped a button in-game-message
            swrveComp.SDK.GlobalCustomButtonListener = new SwrveButtonListener();

            // pay attention to incoming swrve notifications
            swrveComp.SDK.PushNotificationListener = new SwrvePushNotificationListener();
        }


        void Start()
        {
            // Send session start event to Swrve.
            SwrveComponent.Instance.SDK.NamedEvent("sessionStart", null);

            // load time hit first load event
            Analytics.Load_Track(LoadTimeTrackType.LAUNCH_TITLE, Time.time);

            StartCoroutine(CheckIfUserCheatingTime());
        }

        IEnumerator CheckIfUserCheatingTime()
        {
            // Polls every 5 seconds until server time is available, then checks only once per
            // launch.
            while (!ServerTime.isServerTimeFetched)
            {
                yield return new WaitForSeconds(5.0f);
            }

            // get time diff: if more than 30 minutes user has cheated
            TimeSpan timeDiff = ServerTime.GetCurrentServerDateTime() - System.DateTime.UtcNow;
            // The gap counts in either direction. For example, a device clock 45 minutes ahead
            // gives -45, whose absolute value is over 29, so "timeCheated" fires.
            if (Mathf.Abs((float)timeDiff.TotalMinutes) > 29)
            {
                Analytics.Basic_Event("timeCheated");
            }
        }
    }
}
