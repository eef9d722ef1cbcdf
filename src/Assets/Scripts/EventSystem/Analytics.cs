/*
 * Builds analytics event payloads for gameplay, store, quest, load-time and A/B test activity, and
 * passes them to the base class's Finalize_* senders. Init stores the first component as a static
 * instance, and every static sender goes through that instance, so they depend on Init having run.
 * GetStandardPayload adds the player's version, lives, coins and next level to events. Some events
 * also update user properties through the Swrve SDK or log a Facebook app event. PlayerPrefs and
 * SecurePlayerPrefs flags make the first-purchase, biggest-purchase and funnel events fire only
 * once or only on a new maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using DeltaDNA;
using QuameVio;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;
using QuameVio.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

namespace Sony
{
    public class Analytics : AnalyticsBase
    {
        /// <summary>
        /// Looked up by MivilinUnlocked_Event to count collected characters; when unassigned, that
        /// event logs an error and is not sent.
        /// </summary>
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;
        /// <summary>
        /// Prefix for the SecurePlayerPrefs keys that mark a funnel step as already reported; the
        /// FunnelEvents name is appended to it.
        /// </summary>
        const string ONETIMEFUNNEL_KEY = "ANALYTICS_ONETIMEFUNNEL";

        /// <summary>
        /// Set by the first Init call and used by every static sender, so a second component that
        /// calls Init is ignored and never becomes the sender.
        /// </summary>
        static Analytics instance;

        /// <summary>
        /// Read fresh on each access; payload builders dereference its playerData directly, except
        /// GetStandardPayload, which checks both for null.
        /// </summary>
        static QuameVio.Lannodex.LannodexSaveService SaveService { get { return QuameVio.Lannodex.LannodexSaveService.Instance; } }

        /// <summary>
        /// Only the first call runs base.Init; later calls return early, so base initialization
        /// happens once per static instance.
        /// </summary>
        public override void Init()
        {
            if (instance != null)
                return;

            instance = this;

            base.Init();
        }


        protected override void RunWhenInitialized()
        {
            Analytics.Custom_Event("userStats");
            BindToPurchaseService();

            // Listen for FB Login to track that user has connected
            FbService.instance.LoginSuccessEvent += OnFBLoginSuccess;
        }

        /// <summary>
        /// Adds the player's stats only when the save service and its player data both exist, so
        /// early events may carry just clientVersion. levelNumber is one past the last completed
        /// level, e.g. lastLevelCompleted 4 gives 5.
        /// </summary>
        protected override Dictionary<string, object> GetStandardPayload()
        {
            var payload = new Dictionary<string, object>();
            payload.Add("clientVersion", CurrentBundleVersion.version);
            if (SaveService != null
                && SaveService.playerData != null)
            {
                payload.Add("userLives", SaveService.playerData.hearts);
                payload.Add("userCoins", SaveService.playerData.GetCoins());
                payload.Add("levelNumber", SaveService.playerData.lastLevelCompleted + 1);
            }
            return payload;
        }


        // sends an event when the player does something basic in terms of UI, just to make sure they went through
        public static void Basic_Event(string elementName)
        {
            // Every basic event uses the same eventName and is told apart only by elementName.
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "basicEvent");
            payload.Add("elementName", elementName);

            instance.Finalize_Game_Event(payload);
        }

        // Generic event sender.
        // eventName is in the list of approved ones
        // eventData is in a dictonary format of key value pairs
        public static void Custom_Event(string eventName, Dictionary<string, object> payload = null)
        {
            // The caller's pairs are added after eventName, so a caller payload holding an
            // "eventName" key or any key already present makes Dictionary.Add throw before
            // anything is sent.
            var newPayload = new Dictionary<string, object>();
            newPayload.Add("eventName", eventName);
            if (payload != null)
            {
                foreach (var keyPair in payload)
                {
                    newPayload.Add(keyPair.Key, keyPair.Value);
                }
            }

            instance.Finalize_Game_Event(newPayload);
            // A levelComplete event also sends an inventory snapshot; that snapshot goes out as
            // userStats, so it does not trigger this branch again.
            if (eventName == "levelComplete")
            {
                LogPlayerInventory();
            }
        }

        public static void VirtualPurchase_Event(string productName, int productPrice, int levelNumber = -1)
        {
            // Carries only level context: hefty level fields when a hefty level is active, minimap
            // fields when a minimap level is active, possibly both or neither.
            var payload = new Dictionary<string, object>();

            if (UserLevelStats.isHeftyLevel)
            {
                payload.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                payload.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }

            if (UserLevelStats.isMinimapLevel)
            {
                payload.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                payload.Add("minimapId", UserLevelStats.minimapId);
            }

            instance.Finalize_VirtualPurchase_Event(productName, productPrice, payload);
        }

        public static RewardData GetRewardDataForIAP(string productId)
        {
            // Reward data with at least one booster is returned as is; otherwise a single coin
            // booster is added whose quantity comes from the game constants for this product id.
            RewardData data = Deeplinks.GetRewardData(productId);

            if(data.boosters.Count > 0)
            {
                return data;
            }
            else
            {
                data.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, GameConstants.GetCoinQuantityForIap(productId, false), string.Empty, string.Empty));
            }

            return data;
        }

        public static void Iap_Event(UnityEngine.Purchasing.Product p)
        {
            SonyLog.Log(instance, "Received an analytics event to send for product purchased: " + p.definition.id);
            // Coins come from the reward data; if several CoinsSingle boosters are present, the
            // last one in the list wins.
            RewardData rewardData = GetRewardDataForIAP(p.definition.id);
            int coins = 0;
            if (rewardData.boosters.Count > 0)
            {
                for (int i = 0; i < rewardData.boosters.Count; i++)
                {
                    if (rewardData.boosters[i].booster == BoosterType.CoinsSingle)
                    {
                        coins = rewardData.boosters[i].quantity;
                    }
                }
            }

            // A zero coin count is logged as an error but the purchase event is still sent with
            // coins 0.
            if (coins == 0)
                LogIt.Error("Analytics", "Not able to get the amount of coins for product :" + p.definition.id);

            var payload = new Dictionary<string, object>();
            if (UserLevelStats.isHeftyLevel)
            {
                payload.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                payload.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }
            if (UserLevelStats.isMinimapLevel)
            {
                payload.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                payload.Add("minimapId", UserLevelStats.minimapId);
            }
            // The advertising id is included only when some earlier code has stored it under this
            // PlayerPrefs key.
            if (PlayerPrefs.HasKey("Sony_PlatformAdId"))
            {
                payload.Add("adid_google", PlayerPrefs.GetString("Sony_PlatformAdId"));
            }

            payload.Add("isTester", SaveService.playerData.isTester);

            instance.Finalize_Iap_Event(p, "coins", coins, payload);

            // The PlayerPrefs flag makes first-purchase tracking run once per device, on the first
            // purchase that reaches this method.
            if (!PlayerPrefs.HasKey("Sony_FirstPurchaseMade"))
            {
                PlayerPrefs.SetInt("Sony_FirstPurchaseMade", 1);
                instance.PerformFirstPurchaseTracking();
            }

            // Swrve purchasing event and attribute
            IAM.Request("iam.shop.purchaseMade",
                new Dictionary<string, string>() { { "amount", SaveService.playerData.iapPurchaseHistory.Count.ToString() } },
                null, null);

            // The stored maximum defaults to "0", so the first purchase with a positive price
            // always updates it. For example, a stored "2.99" and a price of 4.99 update it to
            // 4.99 and report the new product id.
            float rawPrice = (float)p.metadata.localizedPrice;
            if (rawPrice > float.Parse(PlayerPrefs.GetString("Sony_BiggestUserPurchase", "0")))
            {
                // The store prefix is stripped so the user property holds only the short product
                // name.
                string iAPString = p.definition.storeSpecificId.Replace("com.telbetra.smurfslostvillage.", string.Empty);
                PlayerPrefs.SetString("Sony_BiggestUserPurchase", rawPrice.ToString());
                PlayerPrefs.Save();
                SwrveSDK swrveSDK = SwrveComponent.Instance.SDK;
                swrveSDK.UserUpdate(new Dictionary<string, string>
                {
                    { "highestIap", iAPString }
                });
                SonyLog.Log(instance, "Updated Swrve with new 'highestIap' for user: " + iAPString);
            }
        }

        /// <summary>
        /// Reports the booster inventory quantities and the next level number (last completed plus
        /// one) as a userStats custom event.
        /// </summary>
        public static void LogPlayerInventory()
        {
            var payload = new Dictionary<string, object>();
            payload.Add("boostersPurchased_rainbowBubble", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            payload.Add("boostersPurchased_superfill", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill));
            payload.Add("boostersPurchased_horizontalZap", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap));
            payload.Add("boostersPurchased_verticalZap", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap));
            payload.Add("boostersPurchased_colorClear", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear));
            payload.Add("boostersPurchased_extraBubbles_count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            payload.Add("boostersPurchased_starShower_count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower));
            payload.Add("userLevel", SaveService.playerData.lastLevelCompleted + 1);
            Custom_Event("userStats", payload);
        }

        public static void BonusMission_Event(string missionId, BonusMissionEffector effector, int progress, int goal)
        {
            // retryAmount is read from a PlayerPrefs key built from the mission id and defaults to
            // 0 when nothing has been stored.
            Dictionary<string, object> eventData = new Dictionary<string, object>();

            eventData.Add("missionID", missionId);
            eventData.Add("missionEffector", effector.ToString());
            eventData.Add("missionProgress", progress);
            eventData.Add("missionGoal", goal);
            eventData.Add("retryAmount", PlayerPrefs.GetInt(missionId + "_retryAmount", 0));

            Analytics.Custom_Event("bonusMission", eventData);
        }

        public static void Coins_Event(CoinEffector effector, int amount, string details = "")
        {
            // itemName is included only for a non-empty details string; level context fields
            // follow the same hefty and minimap rules as the purchase events.
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "coinsEvent");
            payload.Add("coinsEffector", effector.ToString());
            payload.Add("amount", amount);

            if (!string.IsNullOrEmpty(details))
                payload.Add("itemName", details);

            if (UserLevelStats.isHeftyLevel)
            {
                payload.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                payload.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }

            if (UserLevelStats.isMinimapLevel)
            {
                payload.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                payload.Add("minimapId", UserLevelStats.minimapId);
            }

            instance.Finalize_Game_Event(payload);
        }


        /// <summary>
        /// Each FunnelEvents value is reported at most once per install, because the flag is set
        /// and saved before the event is sent. A second call for the same value finds 1 and does
        /// nothing.
        /// </summary>
        public static void Funnel_event(FunnelEvents funnelEvent)
        {
            string key = ONETIMEFUNNEL_KEY + funnelEvent.ToString();
            if (SecurePlayerPrefs.GetInt(key, 0) == 0)
            {
                SecurePlayerPrefs.SetInt(key, 1);
                SecurePlayerPrefs.Save();
                Analytics.Basic_Event("Funnel_" + funnelEvent.ToString());
            }
        }

        public static void LevelsChallenge_Event(QuestEffector effector, ActiveSeasonalEvent activeEvent, string rewardId = "")
        {
            // eventData is filled before the null check, but nothing is sent when activeEvent is
            // null.
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("eventName", "levelsChallengeEvent");
            eventData.Add("questEffector", effector);

            if (activeEvent == null)
            {
                SonyLog.Error(instance, "Null activeQuest");
                return;
            }

            eventData.Add("seasonalEventId", activeEvent.seasonalEventId);
            eventData.Add("progress", activeEvent.progress);
            // timeSpent, in whole minutes, is omitted for the COMPLETED effector.
            if (effector != QuestEffector.COMPLETED)
            {
                eventData.Add("timeSpent", System.Convert.ToInt32(activeEvent.TimeSpent().TotalMinutes));
            }

            eventData.Add("price", activeEvent.PayToWinCost());

            // The guid is included only when a value other than the "none" default is stored.
            if (PlayerPrefs.GetString("SeasonalEventGUID", "none") != "none")
            {
                eventData.Add("guid", PlayerPrefs.GetString("SeasonalEventGUID"));
            }

            if (!string.IsNullOrEmpty(activeEvent.seasonCohort))
            {
                eventData.Add("testingCohort", activeEvent.seasonCohort);
            }

            // A missing seasonal event definition is logged, and the event is still sent without a
            // goal.
            if (ActiveSeasonalEvent.seasonalEventData == null)
            {
                SonyLog.Error(instance, "Null seasonal event");
            }
            else
            {
                eventData.Add("goal", ActiveSeasonalEvent.seasonalEventData.amount);
            }

            // The default empty rewardId leaves rewardId out; any non-empty id is added.
            if (rewardId != string.Empty)
            {
                eventData.Add("rewardId", rewardId);
            }

            instance.Finalize_Game_Event(eventData);
        }

        // tracks when the user uses extra lives
        // amount should be -1 when there is no number of lives that is not relevent to the event
        public static void Lives_Event(LifeEffector effector, int amount = -1)
        {
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "livesEvent");

            payload.Add("lifeEffector", effector.ToString());

            if (amount != -1)
            {
                payload.Add("amount", amount);
            }

            instance.Finalize_Game_Event(payload);

            // Checked after the first event is sent, so reaching zero hearts produces a second
            // event with the EMPTIED effector.
            if (SaveService.playerData.hearts == 0)
            {
                var payload2 = new Dictionary<string, object>();
                payload2.Add("lifeEffector", LifeEffector.EMPTIED.ToString());
                instance.Finalize_Game_Event(payload2);
            }
        }

        /// <summary>
        /// Shared by BeginTrackLoadTime and EndTrackLoadTime; NONE means no measurement is running.
        /// Only one load can be timed at a time, and a new Begin overwrites the current one.
        /// </summary>
        static LoadTimeTrackType currentLoadTrackType = LoadTimeTrackType.NONE;
        static System.Diagnostics.Stopwatch currentLoadTrackStopWatch;
        /// <summary>
        /// The stopwatch is created on first use and reset afterwards, so each measurement starts
        /// from zero.
        /// </summary>
        public static void BeginTrackLoadTime(LoadTimeTrackType type)
        {
            currentLoadTrackType = type;

            if (currentLoadTrackStopWatch == null)
            {
                currentLoadTrackStopWatch = new Stopwatch();
            }
            else
            {
                currentLoadTrackStopWatch.Reset();
            }

            currentLoadTrackStopWatch.Start();
        }

        /// <summary>
        /// Needs a preceding BeginTrackLoadTime with a type other than NONE; otherwise it logs and
        /// returns without sending.
        /// </summary>
        public static void EndTrackLoadTime()
        {
            if (currentLoadTrackType == LoadTimeTrackType.NONE)
            {
                SonyLog.Error(instance, "Trying to finish tracking a load type that has not begun. Aborting.");
                return;
            }

            currentLoadTrackStopWatch.Stop();
            // Elapsed time is sent as fractional seconds, e.g. 2.5 for two and a half seconds,
            // unlike Load_Track, which sends a whole number.
            float timeSpent = (float)currentLoadTrackStopWatch.Elapsed.TotalSeconds;

            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload.Add("eventName", "loadTime");
            payload.Add("loadTrackType", currentLoadTrackType.ToString());
            payload.Add("timeSpent", timeSpent);
            payload.Add("deviceName", ClientInfo.DeviceName);

            instance.Finalize_Game_Event(payload);

            // Resetting to NONE makes a second End without a new Begin abort instead of sending a
            // duplicate.
            currentLoadTrackType = LoadTimeTrackType.NONE;
        }

        // send a one off event to track how long it takes to load
        public static void Load_Track(LoadTimeTrackType type, float timeToLoad)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload.Add("eventName", "loadTime");
            payload.Add("loadTrackType", type);
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 3.7 becomes 4
            // and 2.5 becomes 2.
            payload.Add("timeSpent", System.Convert.ToInt32(timeToLoad));
            payload.Add("deviceName", ClientInfo.DeviceName);

            instance.Finalize_Game_Event(payload);
        }

        public static void Minimap_Event(MinimapEffector effector)
        {
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "minimapEvent");

            payload.Add("minimapEffector", effector.ToString());

            // Without an active minimap event, minimapId is left out and the event is still sent
            // with the remaining fields.
            MinimapEventData currentEventdata = MinimapEventManager.Instance.GetActiveEvent();

            if (currentEventdata == null)
            {
                LogIt.Error("Analytics", "Unexpected null currentEventdata.");
            }
            else
            {
                payload.Add("minimapId", currentEventdata.ID);
            }

            payload.Add("miniMapLevelNumber", LannodexMinimapEventService.Instance.GetCurrentEventProgress());
            payload.Add("goal", MinimapEventManager.numberOfLevels);

            var rewardId = LannodexMinimapEventService.Instance.GetRewardIdForCurrentEvent();
            if (!string.IsNullOrEmpty(rewardId))
                payload.Add("rewardId", rewardId);
            // testingCohort and timeSpent are read from game constants and the minimap event
            // service on every call, not from the payload arguments.
            payload.Add("testingCohort", GameConstants.GetString("MINIMAP_EVENT_GROUP"));
            payload.Add("timeSpent", System.Convert.ToInt32(LannodexMinimapEventService.Instance.GetTimeSpent().TotalMinutes));


            instance.Finalize_Game_Event(payload);
        }

        public static void Quest_Event(QuestEffector trigger, ActivePapaQuest activeQuest, string rewardId = "")
        {
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "papaQuest");

            payload.Add("papaQuestEffector", trigger);

            // The effector is already in the payload, but a null quest stops the event entirely.
            if (activeQuest == null)
            {
                SonyLog.Error(instance, "Null activeQuest");
                return;
            }

            payload.Add("papaQuestId", activeQuest.papaQuestId);
            payload.Add("extensionsPurchased", activeQuest.extentions);
            payload.Add("progress", activeQuest.progress);

            // A completed quest always reports timeSpent 0; other effectors report whole minutes
            // from the active quest.
            if (trigger == QuestEffector.COMPLETED)
            {
                payload.Add("timeSpent", 0);
            }
            else
            {
                payload.Add("timeSpent", System.Convert.ToInt32(activeQuest.TimeSpent().TotalMinutes));
            }

            if (PlayerPrefs.GetString("PapaQuestGUID", "none") != "none")
            {
                payload.Add("guid", PlayerPrefs.GetString("PapaQuestGUID"));
            }

            if (!string.IsNullOrEmpty(activeQuest.questCohort))
            {
                payload.Add("testingCohort", activeQuest.questCohort);
            }

            // goal and price come from the static quest definition; when it is null they are
            // omitted and an error is logged.
            if (ActivePapaQuest.quest == null)
            {
                SonyLog.Error(instance, "Null quest");
            }
            else
            {
                payload.Add("goal", ActivePapaQuest.quest.amount);
                payload.Add("price", ActivePapaQuest.quest.basePayToWinCost);
            }

            if (!string.IsNullOrEmpty(rewardId))
                payload.Add("rewardId", rewardId);

            instance.Finalize_Game_Event(payload);
        }

        public static void MivilinUnlocked_Event(string mivilinName)
        {
            if (instance.m_mivilinDatabase == null)
            {
                SonyLog.Error(instance, "null m_mivilinDatabase");
                return;
            }

            // The level passed to the database is one past the highest completed index.
            int lastLevelPlayed = SaveService.playerData.highestLevelCompletedIndex + 1;
            int collectedCount = instance.m_mivilinDatabase.GetCollectedNpcCount(lastLevelPlayed);

            Custom_Event("mivilinUnlocked", new Dictionary<string, object>()
            {
                {"mivilin", mivilinName},
                {"amount", collectedCount},
            });
        }

        public static void Store_Event(StoreEffectorEnum effector, string rewardName = null, int rewardAmount = 0, string placement = null)
        {
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "storeEvent");
            payload.Add("storeEffector", effector);
            // The store prefix is removed from item names so product ids and plain names are
            // reported the same way.
            if (rewardName != null)
            {
                rewardName = rewardName.Replace("com.telbetra.smurfslostvillage.", string.Empty);
                payload.Add("itemName", rewardName);
            }
            if (rewardAmount != 0)
                payload.Add("itemAmount", rewardAmount);

            // With no placement given, the name of the active scene is used.
            if (placement == null)
                placement = SceneManager.GetActiveScene().name;
            payload.Add("placement", placement);

            instance.Finalize_Game_Event(payload);
        }

        public static void Tutorial_Event(string name)
        {
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "tutorial");
            payload.Add("tutorialName", name);

            // Time since first launch, in minutes
            var tss = System.DateTimeOffset.Now - Analytics.SaveService.playerData.timeOfInstall;
            payload.Add("timeSinceFirstLaunch", (int)tss.TotalMinutes);

            Analytics.instance.Finalize_Game_Event(payload);
        }

        public static void IAP_STEP(string purchaseAttemptId, string sku, IapStep iapFunnelStep)
        {
            // guid ties together every step of one purchase attempt; the step name is sent in the
            // placement field.
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "iapEvent");
            payload.Add("guid", purchaseAttemptId);
            payload.Add("placement", iapFunnelStep.ToString());
            payload.Add("productID", sku);

            instance.Finalize_Game_Event(payload);
        }

        public static void IAP_FAILED(string purchaseAttemptId, string sku, IapStep currentStepNotCompleted, IapError error)
        {
            // Same shape as IAP_STEP, plus the error name; placement names the step that did not
            // complete.
            var payload = new Dictionary<string, object>();
            payload.Add("eventName", "iapEvent");
            payload.Add("guid", purchaseAttemptId);
            payload.Add("adError", error.ToString());
            payload.Add("productID", sku);
            payload.Add("placement", currentStepNotCompleted.ToString());

            instance.Finalize_Game_Event(payload);
        }

        /// <summary>
        /// Checks cohort keys 1 to 20 in order and sends one abTest event for each one that is set
        /// and not CONTROL.
        /// </summary>
        public static void ABTest_Event()
        {
            InternalABTestEvent("AB_COHORT_1");
            InternalABTestEvent("AB_COHORT_2");
            InternalABTestEvent("AB_COHORT_3");
            InternalABTestEvent("AB_COHORT_4");
            InternalABTestEvent("AB_COHORT_5");
            InternalABTestEvent("AB_COHORT_6");
            InternalABTestEvent("AB_COHORT_7");
            InternalABTestEvent("AB_COHORT_8");
            InternalABTestEvent("AB_COHORT_9");
            InternalABTestEvent("AB_COHORT_10");
            InternalABTestEvent("AB_COHORT_11");
            InternalABTestEvent("AB_COHORT_12");
            InternalABTestEvent("AB_COHORT_13");
            InternalABTestEvent("AB_COHORT_14");
            InternalABTestEvent("AB_COHORT_15");
            InternalABTestEvent("AB_COHORT_16");
            InternalABTestEvent("AB_COHORT_17");
            InternalABTestEvent("AB_COHORT_18");
            InternalABTestEvent("AB_COHORT_19");
            InternalABTestEvent("AB_COHORT_20");

        }

        private static void InternalABTestEvent(string key)
        {
            var value = string.Empty;
            // Keys missing from the game constants and the CONTROL cohort send nothing.
            if (GameConstants.TryGetString(key, out value))
            {
                if (value == "CONTROL")
                {
                    return;
                }

                var payload = new Dictionary<string, object>();
                payload.Add("eventName", "abTest");
                payload.Add("abCohort", value);

                instance.Finalize_Game_Event(payload);
            }
        }

        /// <summary>
        /// Static, so it stays set across instances for the rest of the session once a purchase
        /// service has been found.
        /// </summary>
        static bool _sBoundToPurchaseService = false;
        static void BindToPurchaseService()
        {
            if (!_sBoundToPurchaseService && PurchaseService.Instance != null)
            {
                _sBoundToPurchaseService = true;
            }
        }

        public static void SetUserLevel(int level)
        {
            Dictionary<string, string> userInformation = new Dictionary<string, string>
             {
                 { "userCurrentLevel", level.ToString() }
             };
            SwrveComponent.Instance.SDK.UserUpdate(userInformation);
        }

        /// <summary>
        /// Ages above 12 count as thirteen or older: 12 gives false, 13 gives true. The result goes
        /// both into a userStats event and into a Swrve user property as a string.
        /// </summary>
        public static void SetUserAge(int age)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "eventName", "userStats" },
                { "isThirteenOrOlder", age > 12 }
            };
            instance.Finalize_Game_Event(payload);

            Dictionary<string, string> userInformation = new Dictionary<string, string>
            {
                { "thirteenOrOlder", (age > 12).ToString() }
            };
            SwrveComponent.Instance.SDK.UserUpdate(userInformation);
        }

        /// <summary>
        /// Subscribed in RunWhenInitialized; it sends a userStats event with the current access
        /// token's user id, then logs a Facebook app event.
        /// </summary>
        void OnFBLoginSuccess()
        {
            var payload = new Dictionary<string, object>
            {
                { "eventName", "userStats"},
                { "facebookId", Facebook.Unity.AccessToken.CurrentAccessToken.UserId}
            };
            instance.Finalize_Game_Event(payload);
            Facebook.Unity.FB.LogAppEvent("facebook_connected", null, null);
        }
    }

}
