using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using DeltaDNA;
using com.adjust.sdk;

namespace Sony
{
    /// <summary>
    /// The base analytics class for Sony.  Wraps logic around common SDKs
    /// and methods that are used for Sony projects.
    /// </summary>
    public abstract class AnalyticsBase : MonoBehaviour
    {
        #region members

        /// <summary>
        /// Turn on to have events logged in the Unity editor, otherwise 
        /// they'll only be logged when running on device.
        /// </summary>
        [SerializeField]
        bool fireEventsInEditor;

        /// <summary>
        /// Turn on to collect and send AdIds for the device advertising id,
        /// Google advertising id, and Adjust ID.  Use these ids for validation
        /// when preforming Facebook installation attributions.
        /// </summary>
        [SerializeField]
        bool collectAdIdentifiers;

        /// <summary>
        /// Utility flag so we know we're already queueing up when waiting for DDNA,
        /// so we don't accidentally start many waits for DDNA.
        /// </summary>
        bool isWaitingForDDNA;

        /// <summary>
        /// These are analytics events that have been queued up before the SDKs have finished
        /// initializing.
        /// </summary>
        List<GameEvent> queuedEvents;


        #endregion


        //**********************************************************
        // Init & Startup
        //**********************************************************

        /// <summary>
        /// Implementing classes should use this method to establish gameSparks
        /// and other analytics SDKs.
        /// </summary>
        protected abstract void RunWhenInitialized();


        /// <summary>
        /// Subclasses must define a way to give standard payload args to the Sony
        /// Analytics backend.
        /// </summary>
        protected abstract Dictionary<string, object> GetStandardPayload();


        /// <summary>
        /// Initializes ddna analytics followed by implementing-class analytics.
        /// </summary>
        public virtual void Init()
        {
            // Init does nothing unless DDNA.Instance exists and has not yet started. A second call
            // therefore never restarts the SDK or re-fires install and update events.
            if (DDNA.Instance == null)
            {
                SonyLog.Error(this, "Init has a null DDNA.Instance");
                return;
            }

            if (DDNA.Instance.HasStarted)
            {
                SonyLog.Error(this, "Init says DDNA.Instance has already started.");
                return;
            }

            DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);

            // ClientVersion is set before StartSDK. The device's unique identifier is passed as
            // the DeltaDNA user id.
            DDNA.Instance.ClientVersion = CurrentBundleVersion.version;
            DDNA.Instance.StartSDK(Keys.DDNA_ENV_KEY, Keys.DDNA_COLLECT_URL, Keys.DDNA_ENGAGE_URL, SystemInfo.deviceUniqueIdentifier);

            // This runs straight after StartSDK. If HasStarted is not yet true, the install and
            // update events take the queued path in Finalize_Game_Event and are still delivered
            // once the SDK starts.
            RunInitialAnalytics();
            RunWhenInitialized();
        }


        /// <summary>
        /// Runs initial analytics, like version update, as well as capturing AdIds if flagged.
        /// </summary>
        void RunInitialAnalytics()
        {
            // check for new install or upgrade
            DetermineNewInstallOrUpgrade();

            // Each ad id is fetched in its own coroutine, so a slow or failed fetch of one does
            // not hold up the other.
            if (collectAdIdentifiers)
            {
                StartCoroutine(CapturePlatformAdId());
                StartCoroutine(CaptureAdjustAdId());
            }
        }


        //**********************************************************
        // UTILITIES
        //**********************************************************

        /// <summary>
        /// Each of Sony's event fire methods are required to assemble a dictionary of
        /// parameters.  This dictionary, to be used by DeltaDNA and others, is then
        /// routed through this method with some default bits added.
        /// </summary>
        /// <param name="eventData">
        /// Dictionary object containing key-value pairs of parameters required
        /// to fire for an event.  Requires a key "eventName".
        /// </param>
        protected void Finalize_Game_Event(Dictionary<string, object> eventData)
        {
            if (eventData == null)
            {
                SonyLog.Error(this, "Null incoming eventData");
                return;
            }

            if (!eventData.ContainsKey("eventName"))
            {
                SonyLog.Error(this, "Incoming eventData does not contain required 'eventName' parameter.");
                return;
            }

            // The event is named from the "eventName" value, and that key is left out of the
            // params. Any other caller key becomes a param as given.
            var gameEvent = new GameEvent(eventData["eventName"].ToString());

            // loop through all incoming params and ignore eventName
            foreach (KeyValuePair<string, object> kvp in eventData)
            {
                if (kvp.Key != "eventName")
                {
                    gameEvent.AddParam(kvp.Key, kvp.Value);
                }
            }


            // add the default payload params:
            Dictionary<string, object> standardPayload = GetStandardPayload();
            // Standard payload params are added after the caller's params on every game event. A
            // null payload adds nothing.
            if (standardPayload != null)
            {
                foreach (KeyValuePair<string, object> kvp in standardPayload)
                {
                    gameEvent.AddParam(kvp.Key, kvp.Value);
                }
            }

            // log pre-fire
            var builder =  new StringBuilder("Analytics event logged. Schema: " + gameEvent.Name);
            // The log lists the params read back from the built event, so it includes the standard
            // payload.
            var dict = gameEvent.AsDictionary();
            foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)dict["eventParams"])
            {
                builder.Append("\n    " + kvp.Key + " : " + kvp.Value);
            }
            builder.Append("\n");
            SonyLog.Log(this, builder.ToString());

            if (DDNA.Instance.HasStarted)
            {
                DDNA.Instance.RecordEvent(gameEvent);
            }
            else
            {
                // queue up the event for later firing
                if (queuedEvents == null)
                {
                    queuedEvents = new List<GameEvent>();
                }

                // The flag keeps only one wait coroutine running however many events arrive before
                // DDNA starts.
                if (!isWaitingForDDNA)
                {
                    isWaitingForDDNA = true;
                    StartCoroutine(FireQueuedEventsOnceStarted());
                }

                // Adding after StartCoroutine is still in time. HasStarted is false on this path,
                // so the coroutine yields in its while loop before it reads the queue.
                queuedEvents.Add(gameEvent);
            }
        }

        /// <summary>
        /// Each of Sony's transaction fire methods are required to assemble a Transaction.
        /// This dictionary, to be used by DeltaDNA and others, is then
        /// routed through this method with some default bits added.
        /// </summary>
        /// <param name="t">
        /// Transaction object containing eventParams.
        /// </param>
        protected void Finalize_Transaction_Event(Transaction t)
        {
            // Transactions get the same standard payload as game events, added on top of any
            // params already set.
            Dictionary<string, object> standardPayload = GetStandardPayload();
            if (standardPayload != null)
            {
                foreach (KeyValuePair<string, object> kvp in standardPayload)
                {
                    t.AddParam(kvp.Key, kvp.Value);
                }
            }

            var logMsg = "Analytics event logged. Schema: " + t.Name;
            var dict = t.AsDictionary();
            foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)dict["eventParams"])
            {
                logMsg += "\n    " + kvp.Key + " : " + kvp.Value;
            }
            logMsg += "\n\n";
            SonyLog.Log(this, logMsg);

            // Unlike Finalize_Game_Event, this records directly, with no queueing on HasStarted.
            DDNA.Instance.RecordEvent(t);
        }


        /// <summary>
        /// Waits for DDNA to finish initializing then sends off all our queued analytic events.
        /// </summary>
        /// <returns></returns>
        IEnumerator FireQueuedEventsOnceStarted()
        {
            // This polls once per frame with no time limit. Queued events are held until DDNA
            // reports that it has started.
            while (!DDNA.Instance.HasStarted)
            {
                yield return null;
            }

            // wait a frame to avoid race conditions
            yield return null;

            // Queued events are recorded in the order they were queued.
            for (int i = 0; i < queuedEvents.Count; i++)
            {
                var logMsg = "Analytics event logged. Schema: " + queuedEvents[i].Name;
                var dict = queuedEvents[i].AsDictionary();
                foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)dict["eventParams"])
                {
                    logMsg += "\n    " + kvp.Key + " : " + kvp.Value;
                }
                logMsg += "\n";
                SonyLog.Log(this, logMsg);

                DDNA.Instance.RecordEvent(queuedEvents[i]);
            }
        }


        /// <summary>
        /// A utility method for firing off a standard VirtualPurchase event and then running it through Swrve, too. 
        /// </summary>
        protected void Finalize_VirtualPurchase_Event(string productName, int productPrice, Dictionary<string, object> extraParams)
        {
            // One item of productName is bought for productPrice units of "coins". For example,
            // productPrice 50 records 50 PREMIUM coins spent, and Swrve gets Purchase(productName,
            // "coins", 50, 1).
            Transaction t = new Transaction(productName,
                                            "PURCHASE",
                                            new Product().AddItem(productName, "ITEM", 1),
                                            new Product().AddVirtualCurrency("coins", "PREMIUM", productPrice));

            // Extra params are added before finalizing, so DeltaDNA receives them along with the
            // standard payload.
            if (extraParams != null)
            {
                foreach (KeyValuePair<string, object> kvp in extraParams)
                {
                    t.AddParam(kvp.Key, kvp.Value);
                }
            }

            Finalize_Transaction_Event(t);

            // Send name-event information to Swrve too
            SwrveComponent.Instance.SDK.Purchase(productName, "coins", productPrice, 1);
        }

        /// <summary>
        /// A utility method for firing off a standard In-App-Purchase event and then running it through Swrve, too.
        /// </summary>
        protected void Finalize_Iap_Event(UnityEngine.Purchasing.Product p, string rewardName, int rewardAmount, Dictionary<string, object> extraParams)
        {
            // receipt is a json-encoded dictionary, containing things like packagename, productId, purchaseTime
            Hashtable receiptTable = MiniJSON.jsonDecode(p.receipt) as Hashtable;

            // for google play this will be the productId
            string productId = p.definition.id;
            // this is the item's value in the user's native currency
            decimal priceAsDecimal = p.metadata.localizedPrice;
            // this is their native currency
            string isoCurrencyCode = p.metadata.isoCurrencyCode;

            // for google play, receipt will be json-encoded and needs extra decode to extract the transaction receipt.
            var playStoreReceiptString = (receiptTable != null ? receiptTable["Payload"].ToString() : "null");
            // The store's transactionID is used unless the Play Store payload carries a signature,
            // which then replaces it. If the receipt is not a JSON object, the receipt string sent
            // is the literal text "null".
            string transactionId = p.transactionID;

            // for google play, the Payload entry is a json-encoded dictionary, containing the json receipt and a signature
            Hashtable playStoreTable = MiniJSON.jsonDecode(playStoreReceiptString) as Hashtable;
            if (playStoreTable != null)
            {
                if (playStoreTable.ContainsKey("signature"))
                {
                    transactionId = playStoreTable["signature"].ToString();
                }

                // The inner "json" entry replaces the whole Payload string as the receipt sent to
                // both DeltaDNA and Swrve.
                if (playStoreTable.ContainsKey("json"))
                {
                    playStoreReceiptString = playStoreTable["json"].ToString();
                }
            }

            // priceAsInt looks like: 1.99 * 100 = 199 cents, or 199 <- int value
            int priceAsInt = (int)Math.Round(priceAsDecimal * 100);

            // assemble into deltaDNA schema
            Transaction t = new Transaction(productId,
                                            "PURCHASE",
                                            new Product().AddVirtualCurrency(rewardName, "PREMIUM", rewardAmount),
                                            new Product().SetRealCurrency(isoCurrencyCode, priceAsInt));

            // The server is always set to "GOOGLE" here, whatever store the product came from.
            t.SetProductId(productId);
            t.SetServer("GOOGLE");
            t.AddParam("transactionReceipt", playStoreReceiptString);
            t.AddParam("transactionReceiptSignature", transactionId);

            // Send name-event information to Swrve too
            SwrveComponent.Instance.SDK.IapGooglePlay(productId,
                                                              double.Parse(priceAsDecimal.ToString()),
                                                              isoCurrencyCode,
                                                              new IapRewards(rewardName, rewardAmount),
                                                              playStoreReceiptString, transactionId);
            // Extra params are added after the Swrve call, so only DeltaDNA receives them.
            if (extraParams != null)
            {
                foreach (KeyValuePair<string, object> kvp in extraParams)
                {
                    t.AddParam(kvp.Key, kvp.Value);
                }
            }

            Finalize_Transaction_Event(t);
        }


        
        /// <summary>
        /// Nothing here records that it ran, so each call sends both the Adjust and the Facebook
        /// event again.
        /// </summary>
        protected void PerformFirstPurchaseTracking()
        {
            SonyLog.Log(this, "Now sending First-Purchase events to Adjust and Facebook.");

            AdjustEvent adjustEvent = new AdjustEvent("FIRST_PURCHASE_EVENT_TOKEN");
            Adjust.trackEvent(adjustEvent);

            Facebook.Unity.FB.LogAppEvent("first_purchase");
        }


        /// <summary>
        /// Deduces whether a user is new to the project or has updated their project to trigger
        /// game initialization events.
        /// </summary>
        void DetermineNewInstallOrUpgrade()
        {
            // First time?
            if (!PlayerPrefs.HasKey("LatestPlayedVersion"))
            {
                // The stored version is written before the events fire, so each install or version
                // change is reported only once.
                PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);
        
                // SWRVE
                SwrveComponent.Instance.SDK.NamedEvent("appInstalled", new Dictionary<string,string>()
                {
                    {"version", CurrentBundleVersion.version}
                });

                // DELTA DNA
                Dictionary<string, object> eventData = new Dictionary<string, object>()
                {
                    {"eventName", "appInstalled"},
                    {"clientVersion", CurrentBundleVersion.version}
                };
                Finalize_Game_Event(eventData);
            }
            // not first time, is our current version different than what's stored?
            else if (PlayerPrefs.GetString("LatestPlayedVersion") != CurrentBundleVersion.version)
            {
                // The previous version must be read before the overwrite on the next line.
                string previousVersion = PlayerPrefs.GetString("LatestPlayedVersion");
                PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);

                // SWRVE
                SwrveComponent.Instance.SDK.NamedEvent("appUpdated", new Dictionary<string,string>()
                {
                    {"version", CurrentBundleVersion.version},
                    {"previousVersion", previousVersion}
                });

                // DELTA DNA
                Dictionary<string, object> eventData = new Dictionary<string, object>()
                {
                    {"eventName", "appUpdated"},
                    {"clientVersion", CurrentBundleVersion.version},
                    {"previousVersion", previousVersion}
                };
                Finalize_Game_Event(eventData);
            }
        }


        //**********************************************************
        // Ad ID Capturing
        //**********************************************************

        /// <summary>
        /// Attempts to capture both the device's adid and the android advertising id
        /// and store them internally for non-core events like "userStats"
        /// </summary>
        IEnumerator CapturePlatformAdId()
        {
            // The key is stored only after a successful fetch. Once it is stored, later launches
            // skip this, and after a failure it is tried again on the next launch.
            if (PlayerPrefs.HasKey("Sony_PlatformAdId"))
            {
                yield break;
            }

            // adjust doesn't wait for things to be  set up, or exit securely, so
            // if we can't get them quickly we just have to abort
            float start = Time.time;
            // Polls once a second using scaled game time and gives up after more than 10 seconds.
            // At most about 11 checks are made.
            while (Adjust.isEnabled() == false)
            {
                // adjust hasnt finished init in 10 seconds, abort
                if (Time.time - start > 10)
                {
                    yield break;
                }

                yield return new WaitForSeconds(1.0f);
            }

            string idType = string.Empty;
            // The lambda captures idType as a variable, so it reads the value assigned just before
            // getGoogleAdId, "adid_google", not the empty string.
            Action<string> onPlatformIdFetched = id =>
            {
                if (!string.IsNullOrEmpty(id))
                {
                    PlayerPrefs.SetString("Sony_PlatformAdId", id);
                    PlayerPrefs.Save();

                    Dictionary<string, object> ddnaData = new Dictionary<string, object> ()
                    {
                        { "eventName", "userStats" },
                        { idType, id }
                    };

                    Finalize_Game_Event(ddnaData);
                }
                else 
                {
                    // A null or empty id stores nothing and reports "<idType>_fetchFailed", for
                    // example "adid_google_fetchFailed".
                    Dictionary<string, object> ddnaData = new Dictionary<string, object> ()
                    {
                        { "eventName", "basicEvent" },
                        { "elementName", idType + "_fetchFailed" }
                    };

                    Finalize_Game_Event(ddnaData);
                }
            };

            idType = "adid_google";
            Adjust.getGoogleAdId(onPlatformIdFetched);
        }

        /// <summary>
        /// Attempts to grab Adjust's advertising id and store it internally for non-core events 
        /// ("userStats")
        /// </summary>
        IEnumerator CaptureAdjustAdId()
        {   
            // Once an Adjust id has been saved, later launches skip the fetch. A failed fetch
            // saves nothing, so it is retried next launch.
            if (PlayerPrefs.HasKey("Sony_AdjustAdId"))
            {
                yield break;
            }

            // adjust doesn't wait for things to be  set up, or exit securely, so
            // if we can't get them quickly we just have to abort
            float start = Time.time;
            while (Adjust.isEnabled() == false)
            {
                // adjust hasn't finished init in 10 seconds, abort
                if (Time.time - start > 10)
                {
                    yield break;
                }

                yield return new WaitForSeconds(1.0f);
            }

            // This reads the id once, with no retry. A null or empty value within this session is
            // reported as a failure.
            string adid = Adjust.getAdid();
            if (!string.IsNullOrEmpty(adid))
            {
                PlayerPrefs.SetString("Sony_AdjustAdId", adid);
                PlayerPrefs.Save();

                // FIRE ANALTICS!!!
                Dictionary<string, object> ddnaData = new Dictionary<string, object> ()
                {
                    { "eventName", "userStats" },
                    { "adid_adjust", adid }
                };
                Finalize_Game_Event(ddnaData);
            }
            else 
            {
                Dictionary<string, object> ddnaData = new Dictionary<string, object> ()
                {
                    { "eventName", "basicEvent" },
                    { "elementName", "adid_adjust_fetchFailed" }
                };
                Finalize_Game_Event(ddnaData);
            }
        }

    }
}
