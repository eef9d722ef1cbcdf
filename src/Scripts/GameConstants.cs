/*
 * Holds the game's tunable numbers and cohort strings in two static dictionaries with built-in
 * defaults, and serves them to the rest of the game through lookup methods. When the Swrve SDK
 * reports fresh user resources, OnSwrveResourcesUpdated overwrites those defaults, refreshes the
 * coin pack table that Init built, and rebuilds ad, notification, store banner and sale settings.
 * It then sets ConstantsLoaded and raises ConstantsLoadedEvent. Every getter still answers before
 * that point, from the defaults, but logs a complaint. Init has to run before the update callback
 * and the IAP lookups, because both index CoinpackInfos.
 */
using System;
using System.Collections.Generic;
using Sony;
using SwrveUnity.ResourceManager;

public class GameConstants : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// First component whose Init runs; used only as the context object passed to the log calls, so
    /// it stays null until Init and is never replaced after.
    /// </summary>
    private static GameConstants instance;

    /// <summary>
    /// Raised once per successful OnSwrveResourcesUpdated, after every field below has been
    /// refreshed and ConstantsLoaded is true.
    /// </summary>
    public static event Action ConstantsLoadedEvent;

    /// <summary>
    /// Starts as a default-constructed instance and is replaced only when the NOTIFICATION_RULES
    /// resource is present.
    /// </summary>
    public static NotificationRules NotificationRules = new NotificationRules();

    /// <summary>
    /// Stays null until an IAM_SALEBTN_TRIGGER resource arrives with a parseable END_DATE; callers
    /// must expect null.
    /// </summary>
    public static IamSaleInfo iamSaleInfo;

    /// <summary>
    /// False until the end of OnSwrveResourcesUpdated; if that method throws before its end, this
    /// stays false and the getters keep warning.
    /// </summary>
    public static bool ConstantsLoaded
    {
        get;
        private set;
    }

    /// <summary>
    /// Each value is both the dictionary key below and the name of the remote resource looked up by
    /// OnSwrveResourcesUpdated. Some keys here, such as the CoinPack quantities and
    /// CurrentEndlessLevel, have no entry in either dictionary, so GetInt on them logs an error and
    /// returns 0.
    /// </summary>
    public static class Keys
    {
        public const string NewUserCoins = "NEW_USER_COINS";
        public const string HeartRegenTime = "HEART_REGEN_TIME";
        public const string MaxHeartLimit = "HEART_LIMIT";
        public const string RefillHeartsCost = "HEART_COST";
        public const string CoinPackOneQuantity = "COINPACK1_AMOUNT";
        public const string CoinPackTwoQuantity = "COINPACK2_AMOUNT";
        public const string CoinPackThreeQuantity = "COINPACK3_AMOUNT";
        public const string CoinPackFourQuantity = "COINPACK4_AMOUNT";
        public const string CoinPackFiveQuantity = "COINPACK5_AMOUNT";
        public const string CoinPackSixQuantity = "COINPACK6_AMOUNT";
        public const string AimlineBoosterPrice = "BOOSTERPRICE_AIMLINE";
        public const string MoreBubblesBoosterPrice = "BOOSTERPRICE_MOREBUBBLES";
        public const string QueueExtendBoosterPrice = "BOOSTERPRICE_QUEUEEXTEND";
        public const string RainbowBubbleBoosterPrice = "BOOSTERPRICE_RAINBOWBUBBLE";
        public const string HorizontalZapBoosterPrice = "BOOSTERPRICE_HORIZONTALZAP";
        public const string VerticalZapBoosterPrice = "BOOSTERPRICE_VERTICALZAP";
        public const string ColorClearBoosterPrice = "BOOSTERPRICE_COLORCLEAR";
        public const string SuperFillBoosterPrice = "BOOSTERPRICE_SUPERFILL";
        public const string SuperFillInLevelBoosterPrice = "BOOSTERPRICE_SUPERFILLINLEVEL";
        public const string StarShowerBoosterPrice = "BOOSTERPRICE_STARSHOWER";
        public const string LowCoinThreshold = "LOW_COIN_THRESHOLD";
        public const string SecondChanceCost = "SECOND_CHANCE_COST";
        public const string SecondChanceBubblesGiven = "SECOND_CHANCE_BUBBLES_GIVEN";
        public const string SecondChanceIncrement = "SECOND_CHANCE_INCREMENT";
        public const string PapaQuestDataGroup = "PAPAS_QUEST_COHORT";
        public const string NotificationCoinsReadyCohort = "NOTIFICATION_COINSREADY_COHORT";
        public const string CoinStoreLayoutCohort = "COINSTORE_LAYOUT_COHORT";
        public const string LevelDataGroup = "LEVEL_DATA_GROUP";
        public const string NpcItemPriceGroup = "NPCITEM_PRICE_GROUP";
        public const string CurrentEndlessLevel = "CURRENT_ENDLESS_LEVEL";
        public const string MaxLevelsAllowedToPlay = "MAX_LEVELS_ALLOWED_TO_PLAY";
        public const string UseZendeskInsteadOfEmail = "USE_ZENDESK_CLIENT";
        public const string StorePricesAscending = "STORE_PRICES_ASCENDING";
        public const string PapaQuestNearCompleteHours = "PAPAQUEST_NEARCOMPLETE_HOURS";
        public const string PapaQuestNearCompleteMinutes = "PAPAQUEST_NEARCOMPLETE_MINUTES";
        public const string FacebookConnectReward = "FACEBOOK_CONNECT_REWARD2";
        public const string IamSaleBtnTrigger = "IAM_SALEBTN_TRIGGER";
        public const string MinCoinsPerBag = "MIN_COINS_PER_BAG";
        public const string MaxCoinsPerBag = "MAX_COINS_PER_BAG";
        public const string CoinsPerMivilinPerDay = "COINS_PER_MIVILIN_PER_DAY";
        public const string MaxBags = "MAX_BAGS_AT_A_TIME";
        public const string SeasonalDataGroup = "SEASONAL_DATA_GROUP";
        public const string FtueDataGroup = "FTUE_DATA_GROUP";
        public const string AimLineGroup = "AIMLINE_GROUP";
        public const string LevelStructureGroup = "LEVEL_STRUCTURE_GROUP";
        public const string FbLoginNativeOverride = "FB_NATIVE_LOGIN_OVERRIDE";
        public const string SmurfetteLevel0Group = "SMURFETTE_LEVEL_0_GROUP";
        public const string FbConnectOnInitialCollectionLoad = "FBCONNECT_INITIAL_COLLECTION_LOAD";
        public const string MinimapEventGroup = "MINIMAP_EVENT_GROUP";
        public const string MinimapEventIsRogueLikeGroup = "MINIMAP_EVENT_ISROGUELIKE_GROUP";
        public const string UnlimitedHeartsEventGroup = "UNLIMITED_HEARTS_EVENT_GROUP";
        public const string DecorationFTUEGroup = "DECORATION_FTUE_GROUP";
        public const string CollectionAdCoinsMinAmt = "COLLECTION_AD_COINS_MIN_AMOUNT";
        public const string CollectionAdCoinsMaxAmt = "COLLECTION_AD_COINS_MAX_AMOUNT";
        public const string ABCohort1 = "AB_COHORT_1";
        public const string ABCohort2 = "AB_COHORT_2";
        public const string ABCohort3 = "AB_COHORT_3";
        public const string ABCohort4 = "AB_COHORT_4";
        public const string ABCohort5 = "AB_COHORT_5";
        public const string ABCohort6 = "AB_COHORT_6";
        public const string ABCohort7 = "AB_COHORT_7";
        public const string ABCohort8 = "AB_COHORT_8";
        public const string ABCohort9 = "AB_COHORT_9";
        public const string ABCohort10 = "AB_COHORT_10";
        public const string ABCohort11 = "AB_COHORT_11";
        public const string ABCohort12 = "AB_COHORT_12";
        public const string ABCohort13 = "AB_COHORT_13";
        public const string ABCohort14 = "AB_COHORT_14";
        public const string ABCohort15 = "AB_COHORT_15";
        public const string ABCohort16 = "AB_COHORT_16";
        public const string ABCohort17 = "AB_COHORT_17";
        public const string ABCohort18 = "AB_COHORT_18";
        public const string ABCohort19 = "AB_COHORT_19";
        public const string ABCohort20 = "AB_COHORT_20";
        public const string IapVerificationEnabled = "IAP_VERIFICATION_ENABLED";
        public const string SecondChanceCost1 = "SECOND_CHANCE_COST_1";
        public const string SecondChanceCost2 = "SECOND_CHANCE_COST_2";
        public const string SecondChanceCost3 = "SECOND_CHANCE_COST_3";
        public const string SecondChanceCost4 = "SECOND_CHANCE_COST_4";
        public const string LocationSaleIamHourLength = "LOCATION_SALE_TIME";
        public const string TimeoutPurchaseValidation = "IAP_TIMEOUT_OKAY";
    }

    /// <summary>
    /// Local defaults for integer constants. Only keys listed here are copied from remote
    /// resources, so a new integer constant needs a default entry here before a remote value can
    /// reach it. Flags like the Zendesk and IAP verification entries are stored as 0 or 1.
    /// </summary>
    static Dictionary<string, int> ints = new Dictionary<string, int>
    {
        { GameConstants.Keys.NewUserCoins, 3000 },
        { GameConstants.Keys.HeartRegenTime, 30 },
        { GameConstants.Keys.MaxHeartLimit, 5 },
        { GameConstants.Keys.RefillHeartsCost, 1100 },
        { GameConstants.Keys.AimlineBoosterPrice, 700 },
        { GameConstants.Keys.MoreBubblesBoosterPrice, 499 },
        { GameConstants.Keys.QueueExtendBoosterPrice, 350 },
        { GameConstants.Keys.RainbowBubbleBoosterPrice, 599 },
        { GameConstants.Keys.HorizontalZapBoosterPrice, 1499 },
        { GameConstants.Keys.VerticalZapBoosterPrice, 999 },
        { GameConstants.Keys.SuperFillBoosterPrice, 399 },
        { GameConstants.Keys.SuperFillInLevelBoosterPrice, 799 },
        { GameConstants.Keys.StarShowerBoosterPrice, 299 },
        { GameConstants.Keys.ColorClearBoosterPrice, 1999 },
        { GameConstants.Keys.LowCoinThreshold, 50 },
        { GameConstants.Keys.SecondChanceCost, 1000 },
        { GameConstants.Keys.SecondChanceBubblesGiven, 5 },
        { GameConstants.Keys.SecondChanceIncrement, 500 },
        { GameConstants.Keys.MaxLevelsAllowedToPlay, 100 },
        { GameConstants.Keys.UseZendeskInsteadOfEmail, 1 },
        { GameConstants.Keys.StorePricesAscending, 0 },
        { GameConstants.Keys.PapaQuestNearCompleteHours, 4 },
        { GameConstants.Keys.PapaQuestNearCompleteMinutes, 30 },
        { GameConstants.Keys.FacebookConnectReward, 0 },
        { GameConstants.Keys.MinCoinsPerBag, 10 },
        { GameConstants.Keys.MaxCoinsPerBag, 20 },
        { GameConstants.Keys.CoinsPerMivilinPerDay, 10 },
        { GameConstants.Keys.MaxBags, 10 },
        { GameConstants.Keys.FbLoginNativeOverride, 0 },
        { GameConstants.Keys.FbConnectOnInitialCollectionLoad, 0 },
        { GameConstants.Keys.TimeoutPurchaseValidation, 0 },
        { GameConstants.Keys.IapVerificationEnabled, 1 },
        { GameConstants.Keys.SecondChanceCost1, 1000 },
        { GameConstants.Keys.SecondChanceCost2, 1500 },
        { GameConstants.Keys.SecondChanceCost3, 2000 },
        { GameConstants.Keys.SecondChanceCost4, 2500 },
        { GameConstants.Keys.LocationSaleIamHourLength, 0 },
        { GameConstants.Keys.CollectionAdCoinsMinAmt, 0 },
        { GameConstants.Keys.CollectionAdCoinsMaxAmt, 0 }
    };

    /// <summary>
    /// Local defaults for cohort and data group names, most of them "CONTROL"; updated remotely
    /// under the same rule as the integer table.
    /// </summary>
    static Dictionary<string, string> strings = new Dictionary<string, string>
    {
        { GameConstants.Keys.LevelDataGroup, "CONTROL" },
        { GameConstants.Keys.PapaQuestDataGroup, "CONTROL" },
        { GameConstants.Keys.SeasonalDataGroup, "CONTROL"},
        { GameConstants.Keys.NotificationCoinsReadyCohort, "A" },
        { GameConstants.Keys.CoinStoreLayoutCohort, "CONTROL" },
        { GameConstants.Keys.AimLineGroup, "CONTROL" },
        { GameConstants.Keys.LevelStructureGroup, "CONTROL" },
        { GameConstants.Keys.FtueDataGroup, "CONTROL" },
        { GameConstants.Keys.SmurfetteLevel0Group, "CONTROL" },
        { GameConstants.Keys.MinimapEventGroup, "CONTROL" },
        { GameConstants.Keys.MinimapEventIsRogueLikeGroup, "CONTROL" },
        { GameConstants.Keys.UnlimitedHeartsEventGroup, "CONTROL" },
        { GameConstants.Keys.NpcItemPriceGroup, "CONTROL" },
        { GameConstants.Keys.DecorationFTUEGroup, "CONTROL" },
        { GameConstants.Keys.ABCohort1, "CONTROL" },
        { GameConstants.Keys.ABCohort2, "CONTROL" },
        { GameConstants.Keys.ABCohort3, "CONTROL" },
        { GameConstants.Keys.ABCohort4, "CONTROL" },
        { GameConstants.Keys.ABCohort5, "CONTROL" },
        { GameConstants.Keys.ABCohort6, "CONTROL" },
        { GameConstants.Keys.ABCohort7, "CONTROL" },
        { GameConstants.Keys.ABCohort8, "CONTROL" },
        { GameConstants.Keys.ABCohort9, "CONTROL" },
        { GameConstants.Keys.ABCohort10, "CONTROL" },
        { GameConstants.Keys.ABCohort11, "CONTROL"},
        { GameConstants.Keys.ABCohort12, "CONTROL" },
        { GameConstants.Keys.ABCohort13, "CONTROL" },
        { GameConstants.Keys.ABCohort14, "CONTROL" },
        { GameConstants.Keys.ABCohort15, "CONTROL" },
        { GameConstants.Keys.ABCohort16, "CONTROL" },
        { GameConstants.Keys.ABCohort17, "CONTROL" },
        { GameConstants.Keys.ABCohort18, "CONTROL" },
        { GameConstants.Keys.ABCohort19, "CONTROL" },
        { GameConstants.Keys.ABCohort20, "CONTROL" },
    };

    /// <summary>
    /// Built from the same two default dictionaries at type initialisation.
    /// </summary>
    static QuameVio.UnityRemoteSettings _remoteSettings = new QuameVio.UnityRemoteSettings(strings, ints);

    /// <summary>
    /// Twelve entries built in Init; only indices 0 to 5 are refreshed from the COINPACK1 to
    /// COINPACK6 resources.
    /// </summary>
    public static IapResource[] CoinpackInfos;

    /// <summary>
    /// Null until a STORE_BANNERS resource arrives, then six strings for pack1 to pack6.
    /// </summary>
    public static string[] StoreBannerInfos;

    /// <summary>
    /// Sets instance only on the first call, but rebuilds CoinpackInfos on every call, so calling
    /// it again after a remote update resets the packs to these defaults.
    /// </summary>
    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        // The sku suffixes here are what GetCoinQuantityForIap and GetInfoForIap compare against,
        // after the store prefix has been removed.
        CoinpackInfos = new IapResource[12];
        CoinpackInfos[0] = new IapResource("coinpack1", 1000, "NONE", 0);
        CoinpackInfos[1] = new IapResource("coinpack2", 3300, "NONE", 0);
        CoinpackInfos[2] = new IapResource("coinpack3", 13000, "NONE", 0);
        CoinpackInfos[3] = new IapResource("coinpack4", 26500, "NONE", 0);
        CoinpackInfos[4] = new IapResource("coinpack5", 68000, "NONE", 0);
        CoinpackInfos[5] = new IapResource("coinpack6", 145000, "NONE", 0);
        CoinpackInfos[6] = new IapResource("starterpack", 2000, "NONE", 0);
        CoinpackInfos[7] = new IapResource("whalepack1", 11550, "NONE", 0);
        CoinpackInfos[8] = new IapResource("whalepack2", 6600, "NONE", 0);
        CoinpackInfos[9] = new IapResource("locationpack1", 13000, "NONE", 0);
        CoinpackInfos[10] = new IapResource("locationpack2", 26500, "NONE", 0);
        CoinpackInfos[11] = new IapResource("locationpack3", 42000, "NONE", 0);
    }

    /// <summary>
    /// If key does not exist, method will just simply return false. If it does, 
    /// method will attempt to read and set value as string within value param.
    /// </summary>
    /// <param name="key">Game constants key.</param>
    /// <param name="value">Game constants value.</param>
    public static bool TryGetString(string key, out string value)
    {
        // Cleared first so a false return always leaves value null.
        value = null;
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        // Unlike GetString, a missing or empty key fails without logging, and the before-load
        // error is logged only when the key is found.
        if (strings.TryGetValue(key, out value))
        {
            if (!ConstantsLoaded)
            {
                SonyLog.Error(instance, "TryGetString(" + key + ", out string) is running before ConstantsLoaded");
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Makes the before-load warning in GetInt fire at most once per run, whereas TryGetInt and
    /// GetString log on every early call.
    /// </summary>
    static bool reportedGetIntConstantsNotLoaded;
    /// <summary>
    /// Returns 0 both for a missing key and for an empty key, so callers can't tell those cases
    /// from a real 0; use TryGetInt when that matters.
    /// </summary>
    public static int GetInt(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            SonyLog.Error(instance, "GetInt got a null or empty key");
            return 0;
        }
        
        int i = 0;
        // This only warns; the lookup below still runs and returns the default value.
        if (!ConstantsLoaded && !reportedGetIntConstantsNotLoaded)
        {
            LogIt.Warn(instance, "GetInt is running before ConstantsLoaded");
            reportedGetIntConstantsNotLoaded = true;
        }

        // For example, before any remote update, GetInt(Keys.MaxHeartLimit) returns 5.
        if (ints.TryGetValue(key, out i))
        {
            return i;
        }
        
        SonyLog.Error(instance, "GetInt cannot find key " + key);
        return 0;
    }

    /// <summary>
    /// Same lookup as GetInt, but reports success through the return value and logs an error on
    /// every failure, including every call before load.
    /// </summary>
    public static bool TryGetInt(string key, out int i)
    {
        i = 0;
        if (string.IsNullOrEmpty(key))
        {
            SonyLog.Error(instance, "TryGetInt got a null or empty key");
            return false;
        }

        // Logged on every call before load, not once; the lookup still proceeds with the defaults.
        if (!ConstantsLoaded)
        {
            SonyLog.Error(instance, "TryGetInt is running before ConstantsLoaded");
        }

        if (ints.TryGetValue(key, out i))
        {
            return true;
        }
        
        SonyLog.Error(instance, "TryGetInt cannot find key " + key);
        return false;
    }

    /// <summary>
    /// Returns null for an empty or unknown key; before a remote update, cohort keys read as
    /// "CONTROL", or "A" for the coins-ready notification cohort.
    /// </summary>
    public static string GetString(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            SonyLog.Error(instance, "GetString got a null or empty key");
            return null;
        }

        string s = null;

        // An error but not a failure: the default string is still returned.
        if (!ConstantsLoaded)
        {
            SonyLog.Error(instance, "GetString is running before ConstantsLoaded");
        }

        if (strings.TryGetValue(key, out s))
        {
            return s;
        }

        SonyLog.Error(instance, "GetString cannot find key " + key);
        return null;
    }

    /// <summary>
    /// Maps a version string to a level cap. Both "major.minor" keys and full version strings work,
    /// because GetMaxLevel tries the full string first. LoadMaxLevels adds to or overwrites these
    /// entries from the remote resource.
    /// </summary>
    static Dictionary<string, int> VersionedMaxLevelNumber = new Dictionary<string, int>()
    {
        { "0.0", 850 },
        { "1.0", 120 },
        { "1.1", 150 }
    };

    /// <summary>
    /// Reduces the build version to "major.minor" and returns the cap from VersionedMaxLevelNumber.
    /// For example, "1.1.5" has no exact entry, becomes "1.1" and yields 150; a dev build or an
    /// unparseable string falls back to "0.0" and yields 850. "2.0.0" finds nothing, logs an
    /// unexpected version and returns 100.
    /// </summary>
    public static int GetMaxLevel()
    {
        int val = 0;

        // "0.0" is the fallback for every failure path below, so a bad version string never throws
        // out of this method.
        string shortVersion = "0.0";
        string versionString = VersionScript.GetVersion();

        if (string.IsNullOrEmpty(versionString))
        {
            SonyLog.Error(instance, "Received null or empty versionString");
            shortVersion = "0.0";
        }
        else if (versionString == "DEV_BUILD" || versionString == "DEV BUILD")
        {
            shortVersion = "0.0";
        }
        else
        {
            // System.Version throws on strings such as "abc" or a lone "1", and the catch below
            // turns that into "0.0".
            try
            {
                Version version = new Version(versionString);
                // Drops the build and revision parts, so "1.0.42" becomes "1.0".
                shortVersion = version.Major + "." + version.Minor;
            }
            catch (Exception e)
            {
                SonyLog.Error(instance, "Got " + e + ": " + e.Message);
                shortVersion = "0.0";
            }
        }

        // Defensive reset; every branch above already assigns a non-empty value.
        if (string.IsNullOrEmpty(shortVersion))
        {
            shortVersion = "0.0";
        }

        // An exact full-version entry, which can only come from the remote resource, takes
        // priority over the major.minor entry.
        if (!string.IsNullOrEmpty(versionString) && VersionedMaxLevelNumber.TryGetValue(versionString, out val))
        {
            return val;
        }
        else if (VersionedMaxLevelNumber.TryGetValue(shortVersion, out val))
        {
            return val;
        }
        else if (!shortVersion.StartsWith("0.") && !shortVersion.StartsWith("1."))
        {
            SonyLog.Error(instance, "Unexpected shortVersion " + shortVersion);
        }

        SonyLog.Log(instance, "shortVersion: " + shortVersion);

        // Fallback cap whenever neither the full version nor the major.minor form has an entry.
        return 100;
    }

    /// <summary>
    /// Do not call this. Swrve SDK calls it.
    /// </summary>
    public static void OnSwrveResourcesUpdated()
    {
        // The whole update runs inside one try; any exception logs and returns before
        // ConstantsLoaded is set, so ConstantsLoadedEvent is not raised and the data may be left
        // partly updated.
        try
        {
            SwrveResourceManager resourceManager = SwrveComponent.Instance.SDK.ResourceManager;

            var logMessage = "Swrve updated GameConstants with remote values...\n";
            var updateCount = 0;

            // The keys are copied into a list first so the loop does not enumerate the dictionary
            // it writes to.
            var intKeys = new List<string>(ints.Keys);
            foreach (var key in intKeys)
            {
                if (resourceManager.UserResources.ContainsKey(key))
                {
                    // The attribute read has the same name as the resource key, with 0 as the
                    // fallback.
                    var val = resourceManager.GetResourceAttribute<int>(key, key, 0);
                    logMessage += "\n> " + key + "\n      Local: " + ints[key] + "  |  Remote: " + val;
                    ints[key] = Convert.ToInt32(val);
                    updateCount++;
                }
            }

            // Same rule as the integer pass: only keys already present locally are replaced, with
            // "-" returned when the attribute is absent.
            var stringKeys = new List<string>(strings.Keys);
            foreach (var key in stringKeys)
            {
                if (resourceManager.UserResources.ContainsKey(key))
                {
                    var val = resourceManager.GetResourceAttribute<string>(key, key, "-");
                    logMessage += "\n> " + key + "\n      Local: " + strings[key] + "  |  Remote: " + val;
                    strings[key] = val.ToString();
                    updateCount++;
                }
            }

            logMessage += "\n\nTotal basic GameConstants updated: " + updateCount;

            SonyLog.Log(instance, logMessage);

            // Resource COINPACKn updates CoinpackInfos[n-1]; the starter, whale and location packs
            // at indices 6 to 11 keep their Init values.
            for (int i = 0; i < 6; i++)
            {
                int resourceNumber = i + 1;
                if (resourceManager.UserResources.ContainsKey("COINPACK" + resourceNumber))
                {
                    // Each field has its own fallback, so a resource lacking an attribute resets
                    // that field to the fallback value rather than keeping the Init value.
                    CoinpackInfos[i].skuSuffix = resourceManager.GetResourceAttribute<string>("COINPACK" + resourceNumber, "sku", "coinpack1").ToString();
                    CoinpackInfos[i].coinAmount = resourceManager.GetResourceAttribute<int>("COINPACK" + resourceNumber, "amount", 1000);
                    CoinpackInfos[i].saleBanner = resourceManager.GetResourceAttribute<string>("COINPACK" + resourceNumber, "saleBanner", "NONE");
                    CoinpackInfos[i].discount = resourceManager.GetResourceAttribute<int>("COINPACK" + resourceNumber, "discount", 0);
                }
            }

            // Runs before the ad and sale sections so the level caps are updated even if a later
            // step throws.
            LoadMaxLevels(resourceManager);

            //Load Rewarded Ad stuff
            if (resourceManager.UserResources.ContainsKey("RAD_RULES_STATES") &&
                resourceManager.UserResources.ContainsKey("RAD_RULES_CONDITIONS"))
            {
                // Ad rules are built only when both the states and conditions resources exist;
                // each flag reads a string attribute and parses it with Convert.ToBoolean,
                // defaulting to false.
                AdDisplayRules rules = default(AdDisplayRules);
                rules.allowIngameBooster = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "allowIngameBooster", "false"));
                rules.allowOutOfHearts = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "allowOutOfHearts", "false"));
                rules.allowPrelevelBooster = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "allowPrelevelBooster", "false"));
                rules.allowSecondChance = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "allowSecondChance", "false"));
                rules.allowCollectionCoins = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "allowCollectionCoins", "false"));
                rules.useInGameBanners = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("RAD_RULES_STATES", "useInGameBanners", "false"));

                SonyLog.Log(instance, "Determining which resource to use for rewarded ads conditions...");

                // Holds the name of the first conditions resource marked as in use, or stays empty
                // if none is.
                String arrStateResourceInUse = String.Empty;
                // Checks RAD_RULES_CONDITIONS, then RAD_RULES_CONDITIONS_2, _3 and _4, and stops
                // at the first whose resourceInUse attribute equals 1.
                for (int i = 1;i<5;i++)
                {
                    String str = "RAD_RULES_CONDITIONS";
                    if (i != 1)
                    {
                        str += "_" + i;
                    }

                    // A resource without that attribute reads as 0, so it is skipped.
                    if (resourceManager.GetResourceAttribute<int>(str, "resourceInUse", 0) == 1)
                    {
                        arrStateResourceInUse = str;
                        SonyLog.Log(instance, "Will use " + str + " for rewarded ads condition");
                        break;
                    }
                }

                // Rewarded video is initialised with these rules only on this branch; otherwise an
                // error is logged and the advertising layer receives no rules from this update.
                if (arrStateResourceInUse != String.Empty || rules.allowCollectionCoins)
                {
                    // These numeric values are stored as strings remotely and parsed by
                    // Convert.ToInt32, which throws on non-numeric text and lands in the outer
                    // catch.
                    rules.minHrsSinceInstallToView = Convert.ToInt32(resourceManager.GetResourceAttribute<string>(arrStateResourceInUse, "minHrsSinceInstallToView", "0"));
                    rules.sharedViewsPerDay = Convert.ToInt32(resourceManager.GetResourceAttribute<string>(arrStateResourceInUse, "sharedMaxViewsPerDay", "0"));
                    rules.sharedTimer = Convert.ToInt32(resourceManager.GetResourceAttribute<string>(arrStateResourceInUse, "sharedTimer", "0"));
                    rules.minimumLevel = Convert.ToInt32(resourceManager.GetResourceAttribute<string>(arrStateResourceInUse, "minimumLevel", "10"));

                    // This value does not depend on the ad conditions State.
                    rules.collectionTimer = Convert.ToInt32(resourceManager.GetResourceAttribute<int>("RAD_RULES_COLLECTION", "cadence", 60));

                    SonyLog.Log(instance, "Resource values for " + arrStateResourceInUse + ":\nminHrs: " + rules.minHrsSinceInstallToView + "\nviews: " + rules.sharedViewsPerDay + "\ntimer: " + rules.sharedTimer + "\nminLevel: " + rules.minimumLevel + "\ncollectionTimer: " + rules.collectionTimer);
                    Sony.Advertising.SetDisplayRulesAndInitRewardedVideo(rules);
                }
                else
                {
                    SonyLog.Error(instance, "No rewarded ads condition resource in use!");
                }
            }

            // A fresh rules object replaces the old one, and every flag defaults to true when its
            // attribute is missing.
            if (resourceManager.UserResources.ContainsKey("NOTIFICATION_RULES"))
            {
                NotificationRules = new NotificationRules();
                NotificationRules.allow4hrRetention = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allow4hrRetention", "true"));
                NotificationRules.allowHeartsRefilled = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowHeartsRefilled", "true"));
                NotificationRules.allowPapaHalfway = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowPapaHalfway", "true"));
                NotificationRules.allowPapaAlmost = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowPapaAlmost", "true"));
                NotificationRules.allowPapaImminent = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowPapaImminent", "true"));
                NotificationRules.allowCoinsReady = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowCoinsReady", "true"));
                NotificationRules.allowCoinBagReady = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowCoinBagReady", "true"));
                NotificationRules.allowPassedFriend = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowPassedFriend", "true"));
                NotificationRules.allowSendHearts = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowSendHearts", "true"));
                NotificationRules.allowHeartsRequested = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowHeartsRequested", "true"));
                NotificationRules.allowUnlockedMivilin = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowUnlockedMivilin", "true"));
                NotificationRules.allowLteStarted = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowLteStarted", "true"));
                NotificationRules.allowNewFriendPlaying = Convert.ToBoolean(resourceManager.GetResourceAttribute<string>("NOTIFICATION_RULES", "allowNewFriendPlaying", "true"));
            }

            // Replaces the whole array; a missing packN attribute becomes "NONE".
            if (resourceManager.UserResources.ContainsKey("STORE_BANNERS"))
            {
                StoreBannerInfos = new string[]
                {
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack1", "NONE").ToString(),
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack2", "NONE").ToString(),
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack3", "NONE").ToString(),
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack4", "NONE").ToString(),
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack5", "NONE").ToString(),
                    resourceManager.GetResourceAttribute<string>("STORE_BANNERS", "pack6", "NONE").ToString()
                };
            }

            // Any earlier sale info is discarded here and rebuilt from this resource.
            if (resourceManager.UserResources.ContainsKey("IAM_SALEBTN_TRIGGER"))
            {
                // Missing text attributes default to an empty string and a missing purchase limit
                // to 0.
                iamSaleInfo = new IamSaleInfo();
                    
                //Trigger
                iamSaleInfo.triggerName = resourceManager.GetResourceAttribute<string>("IAM_SALEBTN_TRIGGER", "IAM_SALEBTN_TRIGGER", String.Empty);
                iamSaleInfo.maxPurchases = resourceManager.GetResourceAttribute<int>("IAM_SALEBTN_TRIGGER", "PURCHASE_LIMIT", 0);
                iamSaleInfo.saleSku = resourceManager.GetResourceAttribute<string>("IAM_SALEBTN_TRIGGER", "SALE_SKU", String.Empty);
                iamSaleInfo.saleId = resourceManager.GetResourceAttribute<string>("IAM_SALEBTN_TRIGGER", "SALE_ID", String.Empty);

                //Workaround for TimeZone
                DateTimeOffset endDateWithTimeZone;
                // END_DATE must parse as a date, optionally with a zone offset; otherwise the sale
                // is dropped entirely.
                if (DateTimeOffset.TryParse(resourceManager.GetResourceAttribute<string>("IAM_SALEBTN_TRIGGER", "END_DATE", String.Empty), out endDateWithTimeZone))
                {
                    endDateWithTimeZone.ToOffset(new TimeSpan(-8, 0,0));
                    iamSaleInfo.endDate = endDateWithTimeZone;
                }
                else
                {
                    // Clears the fields read above too, so callers see either a complete sale with
                    // an end date or null.
                    iamSaleInfo = null;
                }
            }

            // Set only after every section above has finished, so handlers of the event below see
            // the updated values.
            ConstantsLoaded = true;

            // The null check avoids invoking the event when nothing has subscribed.
            if (ConstantsLoadedEvent != null)
            {
                ConstantsLoadedEvent();
            }

            // Runs after the event handlers, once the updated cohort strings are in place.
            Analytics.ABTest_Event();
        }
        catch (Exception e)
        {
            // Catches the whole update, including a null SDK, a null CoinpackInfos when Init has
            // not run, and failed conversions.
            Sony.SonyLog.Error(instance, "OnSwrveResourcesUpdated received " + e + ": " + e.Message);
        }
    }

    /// <summary>
    /// Treats each attribute of the MAX_LEVELS_ALLOWED_TO_PLAY resource as a version-to-level pair.
    /// For example, an attribute "1.2" = "200" adds that entry, and "1.0" = "130" overwrites the
    /// built-in 120.
    /// </summary>
    private static void LoadMaxLevels(SwrveResourceManager resourceManager)
    {
        if (resourceManager == null)
        {
            SonyLog.Error(instance, "Null resourceManager");
            return;
        }

        // With no such resource, the built-in table stays as it was.
        if (resourceManager.UserResources.ContainsKey(GameConstants.Keys.MaxLevelsAllowedToPlay))
        {
            SwrveResource resource = resourceManager.GetResource(GameConstants.Keys.MaxLevelsAllowedToPlay);
            if (resource == null || resource.Attributes == null)
            {
                SonyLog.Error(instance, "Missing max levels resource.");
                return;
            }

            // Entries are only added or overwritten, never removed, so versions absent from the
            // resource keep their earlier caps.
            foreach (var kvp in resource.Attributes)
            {
                // Empty and non-integer values are skipped one by one, so one bad attribute
                // doesn't block the others.
                if (string.IsNullOrEmpty(kvp.Value))
                {
                    continue;
                }

                int val;
                if (!int.TryParse(kvp.Value, out val))
                {
                    continue;
                }

                // The attribute name is used as the version key exactly as written, with no
                // normalisation.
                VersionedMaxLevelNumber[kvp.Key] = val;
            }
        }
    }

    /// <summary>
    /// Maps a store product id to its coin count via CoinpackInfos, returning 0 for an empty id, an
    /// unknown sku or any exception. The flag only silences the before-load error, for callers that
    /// have to ask early.
    /// </summary>
    public static int GetCoinQuantityForIap(string productId, bool disableConstantsLoadedError = false)
    {
        try
        {
            // The lookup runs anyway and uses the Init defaults before any remote update.
            if (!ConstantsLoaded && disableConstantsLoadedError == false)
            {
                SonyLog.Error(instance, "GetCoinQuantityForIap is running before ConstantsLoaded.");
            }

            if (String.IsNullOrEmpty(productId))
            {
                SonyLog.Error(instance, "Received null or empty productId");
                return 0;
            }

            // If the id lacks Iap.kProductPrefix, the id itself is compared unchanged, not
            // lowercased, so only an exact sku suffix will match.
            string skuSuffix = productId;
            if (productId.Contains(Iap.kProductPrefix) == false)
            {
                SonyLog.Error(instance, "Unable to recognize productId " + productId);
            }
            else
            {
                // Lowercases the id, then strips the prefix. For example, the prefix followed by
                // "coinpack2" becomes "coinpack2", which matches index 1 and gives 3300 with the
                // defaults.
                skuSuffix = productId.ToLower().Replace(Iap.kProductPrefix, String.Empty);
            }

            // Scans in index order and returns the first exact, case-sensitive match, so if a
            // remote update makes two packs share a suffix, the lower index wins.
            for (int i = 0; i < CoinpackInfos.Length; ++i)
            {
                if (skuSuffix == CoinpackInfos[i].skuSuffix)
                {
                    return CoinpackInfos[i].coinAmount;
                }
            }

            // Builds a comma-separated list of every known suffix, writing "null" for unset ones,
            // for the error message below.
            string knownSkus = String.Empty;
            for (int i = 0; i < CoinpackInfos.Length; ++i)
            {
                string skuData = CoinpackInfos[i].skuSuffix != null ? CoinpackInfos[i].skuSuffix : "null";
                knownSkus += skuData;
                if (i < (CoinpackInfos.Length - 1))
                {
                    knownSkus += ", ";
                }

            }

            SonyLog.Error(instance, "Unable to find coin amount for " + skuSuffix + ". Known: " + knownSkus);
            return 0;
        }
        catch (Exception e)
        {
            SonyLog.Error(instance, "GetCoinQuantityForIap received " + e + ": " + e.Message);
            return 0;
        }
    }

    /// <summary>
    /// Same sku resolution as GetCoinQuantityForIap, but returns the whole pack entry, or null
    /// where that method returns 0.
    /// </summary>
    public static IapResource GetInfoForIap(string productId, bool disableConstantsLoadedError = false)
    {
        try
        {
            if (!ConstantsLoaded && disableConstantsLoadedError == false)
            {
                SonyLog.Error(instance, "GetCoinQuantityForIap is running before ConstantsLoaded.");
            }
            
            if (String.IsNullOrEmpty(productId))
            {
                SonyLog.Error(instance, "Received null or empty productId");
                return null;
            }
            
            // Same rule as above: without the prefix, the raw id must equal a suffix exactly.
            string skuSuffix = productId;
            if (productId.Contains(Iap.kProductPrefix) == false)
            {
                SonyLog.Error(instance, "Unable to recognize productId " + productId);
            }
            else
            {
                skuSuffix = productId.ToLower().Replace(Iap.kProductPrefix, String.Empty);
            }

            // Returns the entry stored in CoinpackInfos, the one OnSwrveResourcesUpdated updates,
            // not a separate copy built here.
            for (int i = 0; i < CoinpackInfos.Length; ++i)
            {
                if (skuSuffix == CoinpackInfos[i].skuSuffix)
                {
                    return CoinpackInfos[i];
                }
            }

            string knownSkus = String.Empty;
            for (int i = 0; i < CoinpackInfos.Length; ++i)
            {
                string skuData = CoinpackInfos[i].skuSuffix != null ? CoinpackInfos[i].skuSuffix : "null";
                knownSkus += skuData;
                if (i < (CoinpackInfos.Length - 1))
                {
                    knownSkus += ", ";
                }
                
            }
            
            SonyLog.Error(instance, "Unable to find coin amount for " + skuSuffix + ". Known: " + knownSkus);
            return null;            
        }
        catch (Exception e)
        {
            SonyLog.Error(instance, "GetCoinQuantityForIap received " + e + ": " + e.Message);
            return null;
        }
    }
}
