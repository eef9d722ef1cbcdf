using UnityEngine;
using System;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using QuameVio.Lannodex;
using QuameVio;
using Facebook.Unity;
using Sony;
using UnityEngine.Purchasing;
using QuameVio.Popups;
using UnityEngine.SceneManagement;
using QuameVio.Purchasing;

namespace Sony {
    public class Deeplinks : MonoBehaviour  {
	
        //Gets set to true during ProcessSavedDeeplink if the Deeplink should open a popup to a specific page
        public static bool deeplinkPopupOpen;

        public static string savedDeeplink = string.Empty;

        private static Deeplinks instance;

        private CollectionHudManager _colHud;
        private CollectionHudManager colHud {
            get {
                if(_colHud != null) {
                    return _colHud;
                }

                _colHud = GameObject.FindObjectOfType<CollectionHudManager>();

                return _colHud;
            }
        }

        private CollectionController _colCon;
        private CollectionController colCon {
            get {
                if(_colCon != null) {
                    return _colCon;
                }

                _colCon = GameObject.FindObjectOfType<CollectionController>();

                return _colCon;
            }
        }

        private LannodexActualGame _game;
        private LannodexActualGame game {
            get {
                if(_game != null) {
                    return _game;
                }

                _game = GameObject.FindObjectOfType<LannodexActualGame>();

                return _game;
            }
        }

        private MivilinInventory _inventory;
        private MivilinInventory inventory {
            get {
                if(_inventory != null) {
                    return _inventory;
                }

                _inventory = GameObject.FindObjectOfType<MivilinInventory>();

                return _inventory;
            }
        }

        public const string PlayerPrefsRewardKey = "deepRewards";
		
        public void Init() {
            if(instance == null)
                instance = this;
        }

        public static void ProcessSavedDeeplink(Action onComplete) {
            if(String.IsNullOrEmpty(savedDeeplink) || instance == null) {
                if (onComplete != null)
                    onComplete();

                return;
            }

            deeplinkPopupOpen = savedDeeplink == "showShop" || savedDeeplink == "showSettings";
            Process(savedDeeplink);

            if (instance != null)
                instance.StartCoroutine(instance.WaitForDeeplinkDismissal(onComplete));

            savedDeeplink = null;
        }

        public static void Process(string link) {
            if (link.Contains("iap-{"))
            {
                instance.HandleIap(link);
            } else if (link.Contains("iap-")) {
                // Backwards compatibility with IAM deeplinks
                instance.HandleIapBasic(link);
            } else if (link.Contains("grantRewards-{")) {
                instance.HandleGrantRewards(link);
            } else if (link.Contains("grantCoins-")) {
                instance.HandleGrantCoins(link);
            } else if (link.Contains("grantBooster-")) {
                instance.HandleGrantBooster(link);
            } else if(link.Contains("connectFacebook")) {
                instance.HandleConnectFacebook(link);
            } else {
                switch (link) {
                    case "emailSupport":
                        instance.EmailSupport();
                        break;
                    case "showShop":
                        if (SceneManager.GetActiveScene().name == "Collection") {
                            instance.colHud.HandleCoinShopRequested();
                        } else if (SceneManager.GetActiveScene().name == "LannodexGameplay") {
                            instance.game.OpenCoinStoreFromDeeplink();
                        }
                        break;
                    case "showSettings":
                        instance.colHud.OpenSettingsPopup();
                        break;
                    case "heartSend":
                        instance.colHud.HandleLeaderboardButtonClicked();
                        break;
                    case "heartReceived":
                        instance.colHud.OpenMailboxPopup();
                        break;
                    case "startLevel":
                        instance.colHud.HandleGameplayRequested();
                        break;
                    case "heftysChallenge":
                        instance.colHud.HandleHeftysChallengeGameplayRequested();
                        break;
                    case "mission":
                        break;
                    case "missionBook":
                        break;
                    case "papaQuest":
                        if (GameObject.FindObjectOfType<PapaQuestHUD>() != null) {
                            GameObject.FindObjectOfType<PapaQuestHUD>().PopQuestPopup();
                        }
                        break;
                    case "minimap":
                        if (GameObject.FindObjectOfType<LannodexMinimapEventHUD>() != null) {
                            GameObject.FindObjectOfType<LannodexMinimapEventHUD>().OnClick();
                        }
                        break;
                    case "levelsChallenge":
                        if (GameObject.FindObjectOfType<SeasonalEventHUD>() != null) {
                            GameObject.FindObjectOfType<SeasonalEventHUD>().OnClick();
                        }
                        break;
                    case "saleIAM":
                        if (GameObject.FindObjectOfType<IamSaleButton>() != null) {
                            GameObject.FindObjectOfType<IamSaleButton>().ShowIAM();
                        }
                        break;
                    case "showAppReviewPage":
                        #if UNITY_ANDROID
                        Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.smurfslostvillage");
                        #elif UNITY_IPHONE
                        // Apple will auto redirect normal app store url to review page
                        Application.OpenURL ("https://itunes.apple.com/ZA/app/id1326994002?mt=8");
                        #endif
                        break;
                    case "showAppStore":
                        #if UNITY_ANDROID
                        Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.smurfslostvillage");
                        #elif UNITY_IPHONE
                        Application.OpenURL ("https://itunes.apple.com/ZA/app/id1326994002?mt=8");
                        #endif
                        break;
                    case "showMoreGames":
                        #if UNITY_ANDROID
                        Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
                        #elif UNITY_IOS
                        Application.OpenURL("https://itunes.apple.com/gb/developer/example-studio/id1000000000");
                        #endif
                        break;
                    case "requestPushPermission":
                        // This is an empty deeplink.
                        break;
                    default:
                        break;
                }
            }
        }

        void HandleConnectFacebook(string link) {

            if(link.Contains("-")) {
                int.TryParse(link.Substring(link.IndexOf("-")+1), out instance.fbConnectRewardAmount);
            }

            if (instance.fbConnectRewardAmount != 0) {
                FbService.instance.LoginSuccessEvent += instance.HandleFBConnectReward;
            }

            string[] readPermissions = new string[] { "public_profile", "email", "user_friends" };
            FbService.instance.Login(readPermissions);
        }

        //grantBooster-moreBubbles-1-link.com
        //             0           1 2
        void HandleGrantBooster(string link) {
            link = link.Replace("grantBooster-", string.Empty);

            string[] allTextSplit = link.Split(new char[] {'-'});

            BoosterType rewardBooster;
            switch (allTextSplit[0]) {
                case "moreBubbles":
                    rewardBooster = BoosterType.MoreBubbles;
                    break;
                case "queueExtend":
                    rewardBooster = BoosterType.QueueExtend;
                    break;
                case "rainbowBubble":
                    rewardBooster = BoosterType.RainbowBubble;
                    break;
                case "superFill":
                    rewardBooster = BoosterType.SuperFill;
                    break;
                case "unlimitedHearts":
                    rewardBooster = BoosterType.UnlimitedHearts;
                    break;
                default:
                    SonyLog.Warning (instance, "Cannot parse IAM reward type.");
                    return;
            }

            int rewardAmount = 1;
            if (!int.TryParse(allTextSplit[1], out rewardAmount)) {
                SonyLog.Warning (instance, "Cannot parse IAM reward amount.");
            }

            if (SceneManager.GetActiveScene().name == "Collection") {
                colHud.OpenBoosterGrantedPopup(rewardBooster, rewardAmount);
            } else if (SceneManager.GetActiveScene().name == "LannodexGameplay") {
                game.OpenBoosterGrantedPopup(rewardBooster, rewardAmount);
            }

            // Link to URL
            if (allTextSplit.Length == 3) {
                Application.OpenURL(allTextSplit[2]);
            }
        }

        //grantCoins-1000-link.com
        //       0    1
        void HandleGrantCoins(string link) {
            link = link.Replace("grantCoins-", string.Empty);

            string[] allTextSplit = link.Split(new char[] {'-'});

            int rewardAmount = 0;
            if (int.TryParse(allTextSplit[0], out rewardAmount)) {
                MivilinInventory.AddCoins(rewardAmount, CoinEffector.GIFTIAM);

                LannodexSaveService.Instance.Save(true);

                if (SceneManager.GetActiveScene().name == "Collection") {
                    colHud.OpenPurchaseSuccessPopup(rewardAmount);
                } else if (SceneManager.GetActiveScene().name == "LannodexGameplay") {
                    game.OpenBoosterGrantedPopup(BoosterType.CoinsSingle, rewardAmount);
                }
            } else {
                SonyLog.Warning (instance, "Cannot parse IAM reward amount.");
            }

            // Link to URL
            if(allTextSplit.Length == 2) {
                Application.OpenURL(allTextSplit[1]);
            }
        }

        //grantRewards-{"coins":2000,"moreBubbles":2}-link.com
        //           0                                1
        void HandleGrantRewards(string link) {
            link = link.Replace("grantRewards-", string.Empty);

            string[] outerStructure = link.Split(new char[] {'-'});

            Hashtable jsonChosenRewards = MiniJSON.jsonDecode (outerStructure[0]) as Hashtable;
            if(jsonChosenRewards == null)
            {
                SonyLog.Error (instance, "Unable to decode rewards JSON.");
                return;
            }

            currentDeeplinkOrigin = IAM.lastRequestor ?? "Deeplink";
            currentIapRewards = ParseMessageRewards(outerStructure[0]);

            if (SceneManager.GetActiveScene().name == "Collection") {
                // Pop rewards sequence, if this is available
                colHud.rewardSequenceHud.PopRewards (currentIapRewards, RewardSequenceType.IAP);

                // Link to URL
                if(outerStructure.Length == 2) {
                    Application.OpenURL(outerStructure[1]);
                }
            }
        }

        //iap-skuA-500-bbbbbbb
        //0    1   2
        void HandleIapBasic(string link) {
            string currentDeeplinkOrigin = IAM.lastRequestor ?? "Deeplink";

            link = link.Replace("iap-", string.Empty);

            string[] allTextSplit = link.Split(new char[] {'-'});

            int numCoins;
            if(int.TryParse(allTextSplit[1], out numCoins))
            {
                string skuString = Iap.kProductPrefix + allTextSplit[0];

                currentIapRewards = new RewardData();
                currentIapRewards.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, Convert.ToInt32(allTextSplit[1]), null, null));

                // We must save the reward amount by remember the sku ID, so that we can retrieve it to pay it out after
                // a successful real money transaction.
                SaveRewardAmount(skuString, numCoins);
                currentIapCoinReward = numCoins;

                PurchaseService.Instance.PurchaseProduct (skuString, HandlePurchaseResult);

                Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, skuString, numCoins, currentDeeplinkOrigin);
            }
            else
            {
                SonyLog.Warning (instance, "Cannot parse IAM reward amount.");
            }
        }

        void HandleIap(string link) {
            
            link = link.Replace("iap-", string.Empty);

            Hashtable jsonObject = MiniJSON.jsonDecode (link) as Hashtable;
            if(jsonObject == null)
            {
                SonyLog.Error (instance, "Unable to decode rewards JSON.");
                return;
            }

            if (!jsonObject.ContainsKey ("sku")) {
                SonyLog.Error (instance, "Sku not supplied. Aborting sale deeplink.");
                return;
            }

            currentDeeplinkOrigin = IAM.lastRequestor ?? "Deeplink";

            string sku = jsonObject["sku"].ToString();
            currentIapRewards = ParseMessageRewards(link);

            // Get coin amount for analytics
            int coins = jsonObject.ContainsKey("coins") ? Convert.ToInt32(jsonObject["coins"]) : 0;

            string skuString = Iap.kProductPrefix + sku;
            if (string.IsNullOrEmpty (sku)) {
                SonyLog.Error (instance, "Deeplink purchase SKU is null.");
                return;
            }
            if (currentIapRewards.boosters.Count == 0) {
                SonyLog.Error (instance, "Deeplink rewards could not be parsed.");
                return;
            }

            // We must save the reward amount by remember the sku ID, so that we can retrieve it to pay it out after
            // a successful real money transaction.
            SaveRewardAmount(skuString, link);

            PurchaseService.Instance.PurchaseProduct (skuString, HandlePurchaseResult);

            Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, skuString, coins, currentDeeplinkOrigin);
        }

        static int currentIapCoinReward = 0;
        static RewardData currentIapRewards = null;
        static string currentDeeplinkOrigin = string.Empty;
        private static void HandlePurchaseResult(string sku, Product p, bool wasSuccessful, Action fulfill) {
            
            var hudManager = GameObject.FindObjectOfType<CollectionHudManager>();
            var game = GameObject.FindObjectOfType<LannodexActualGame>();
            var mivilinInventory = GameObject.FindObjectOfType<MivilinInventory>();

            if (wasSuccessful && p != null) {
                Analytics.Store_Event(StoreEffectorEnum.PURCHASE, p.definition.id, currentIapCoinReward, currentDeeplinkOrigin);
                if (mivilinInventory == null) {
                    SonyLog.Error (instance, "Null inventory");
                    return;
                }

                if (SceneManager.GetActiveScene().name == "Collection") {
                    hudManager.rewardSequenceHud.PopRewards (currentIapRewards, RewardSequenceType.IAP);
                } else {
                    MultiPurchaseSuccessPopupView popup = NewPopupService.Instance.GetPopup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
                    if(popup != null)
                    {
                        IMultiPurchaseSuccessPopupViewModel viewmodel = new MultiPurchaseSuccessPopupViewModel (currentIapRewards);
                        popup.ViewModel = viewmodel;
                        popup.CloseEvent += MultiPurchaseSuccessPopupViewOnCloseEvent;
                        NewPopupService.Instance.OpenAndGoToFrontOfQueue (popup);
                    }

                    RewardSystem.UpdateRewardDataInInventory (currentIapRewards, RewardSequenceType.IAP);
                }

                var saveService = LannodexSaveService.Instance;

                ClearRewardAmount(sku);

                if (saveService == null) {
                    SonyLog.Error (instance, "Null SaveService");
                    return;
                }

                saveService.Save(true);
                if (fulfill == null) {
                    SonyLog.Error (instance, "Null fulfill");
                    return;
                }
                fulfill ();
            } else {
                string skuText = sku;
                if(p != null) {
                    skuText = p.definition.id;
                }
                Analytics.Store_Event(StoreEffectorEnum.FAIL, skuText, currentIapCoinReward, currentDeeplinkOrigin);

                if (SceneManager.GetActiveScene().name == "Collection"
                    && hudManager != null) {
                    hudManager.OpenPurchaseFailedPopup ();
                } else if (SceneManager.GetActiveScene ().name == "LannodexGameplay"
                    && game != null) {
                    game.OpenPurchaseFailedPopup ();
                }
            }
        }

        static void MultiPurchaseSuccessPopupViewOnCloseEvent() {
            var popup = NewPopupService.Instance.GetPopup<MultiPurchaseSuccessPopupView> ("MultiPurchaseSuccessPopup");
            popup.CloseEvent -= MultiPurchaseSuccessPopupViewOnCloseEvent;
            NewPopupService.Instance.ClosePopup (popup);
        }

        public static void ClearRewardAmount(string productId) {
            try {
                PlayerPrefs.DeleteKey (PlayerPrefsRewardKey + "_" + productId);
                string jsonRewards = PlayerPrefs.GetString (PlayerPrefsRewardKey, null);
                Dictionary<string, int> rewardDictionary = new Dictionary<string, int>();
                if (!string.IsNullOrEmpty (jsonRewards)) {
                    jsonRewards = Encryption.Decrypt (jsonRewards);
                    rewardDictionary = JsonConvert.DeserializeObject<Dictionary<string, int>> (jsonRewards);
                }

                if (rewardDictionary.ContainsKey (productId)) {
                    rewardDictionary.Remove (productId);
                    jsonRewards = JsonConvert.SerializeObject (rewardDictionary);
                    jsonRewards = Encryption.Encrypt (jsonRewards);
                    PlayerPrefs.SetString (PlayerPrefsRewardKey, jsonRewards);
                }
            } catch (Exception e) {
                SonyLog.Error (instance, "SaveRewardAmount got " + e + ": " + e.Message);
            }
        }

        private static void SaveRewardAmount(string productId, int rewardAmount) {
            PlayerPrefs.SetInt (PlayerPrefsRewardKey + "_" + productId, rewardAmount);
        }

        private static void SaveRewardAmount(string productId, string rewardJson) {
            PlayerPrefs.SetString (PlayerPrefsRewardKey + "_" + productId, rewardJson);
        }

        public static RewardData GetRewardData(string productId) {
            int parsedCoinReward = PlayerPrefs.GetInt (PlayerPrefsRewardKey + "_" + productId, -1);

            // If we don't have a saved int, we may have a bundle with a special rewardData dictionary saved as JSON
            if (parsedCoinReward == -1) {
                string rewardJson = PlayerPrefs.GetString (PlayerPrefsRewardKey + "_" + productId, string.Empty);
                if (!string.IsNullOrEmpty (rewardJson)) {
                    PlayerPrefs.DeleteKey (PlayerPrefsRewardKey + "_" + productId);
                    return ParseMessageRewards (rewardJson);
                } else {
                    return new RewardData ();
                }
            } else {
                PlayerPrefs.DeleteKey (PlayerPrefsRewardKey + "_" + productId);
                RewardData rewards = new RewardData ();
                rewards.boosters.Add (new BoosterTouple (BoosterType.CoinsSingle, parsedCoinReward, string.Empty, string.Empty));
                return rewards;
            }
        }

        int fbConnectRewardAmount;
        void HandleFBConnectReward() {
            CollectionHudManager colManager = GameObject.FindObjectOfType<CollectionHudManager>();
            colManager.OpenPurchaseSuccessPopup(fbConnectRewardAmount);
            MivilinInventory.AddCoins(fbConnectRewardAmount, CoinEffector.GIFTFBCONNECT);
            LannodexSaveService.Instance.Save(true);
            FbService.instance.LoginSuccessEvent -= HandleFBConnectReward;
        }

        IEnumerator WaitForDeeplinkDismissal(Action onComplete) {
            while(deeplinkPopupOpen) {
                yield return null;
            }

            if (onComplete != null)
                onComplete();
        }

        void EmailSupport() {
            var saveService = LannodexSaveService.Instance;

            string appName = WWW.EscapeURL("Lannodex");
            appName = appName.Replace("+","%20");

            //Check facebook status, report id
            string facebookId = string.Empty;
            if (FB.IsLoggedIn) {
                if (AccessToken.CurrentAccessToken != null) {
                    facebookId = AccessToken.CurrentAccessToken.UserId + " (Logged In)";
                } else {
                    facebookId = "(Not Available)";
                }
            } else {
                facebookId = "(Not Logged In)";
            }

            string emailBody = "Add any additional details of the issue here\n\nDevice ID: "+SystemInfo.deviceUniqueIdentifier + "\nUser ID: " + saveService.userId + "\nFacebook ID: " + facebookId+ "\nDevice Version: " +SystemInfo.deviceModel + "\nClient Version: "+CurrentBundleVersion.version + "\nOS: "+SystemInfo.operatingSystem;
            emailBody = WWW.EscapeURL(emailBody);

            emailBody = emailBody.Replace("+","%20");
            string supportEmail = "support@studio.example";

            string email = "mailto:" + supportEmail + "?subject=" + appName + "&body="+emailBody;

            Application.OpenURL(email);
        }

        public static RewardData ParseMessageRewards(string payloadString) {
            Hashtable payload = MiniJSON.jsonDecode (payloadString) as Hashtable;

            RewardData returnBoosters = new RewardData ();
            if (payload.ContainsKey("coins")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, Convert.ToInt32(payload["coins"]), null, null));
            }
            if (payload.ContainsKey("hearts")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.ExtraHearts, Convert.ToInt32(payload["hearts"]), null, null));
            }
            if (payload.ContainsKey("unlimitedHearts")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.UnlimitedHearts, Convert.ToInt32(payload["unlimitedHearts"]), null, null));
            }
            if (payload.ContainsKey("superFill")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.SuperFill, Convert.ToInt32(payload["superFill"]), null, null));
            }
            if (payload.ContainsKey("rainbowBubble")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.RainbowBubble, Convert.ToInt32(payload["rainbowBubble"]), null, null));
            }
            if (payload.ContainsKey("moreBubbles")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.MoreBubbles, Convert.ToInt32(payload["moreBubbles"]), null, null));
            }
            if (payload.ContainsKey("colorClear")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.ColorClear, Convert.ToInt32(payload["colorClear"]), null, null));
            }
            if (payload.ContainsKey("horizontalZap")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.HorizontalZap, Convert.ToInt32(payload["horizontalZap"]), null, null));
            }
            if (payload.ContainsKey("verticalZap")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.VerticalZap, Convert.ToInt32(payload["verticalZap"]), null, null));
            }
            if (payload.ContainsKey("starShower")) {
                returnBoosters.boosters.Add(new BoosterTouple(BoosterType.StarShower, Convert.ToInt32(payload["starShower"]), null, null));
            }

            return returnBoosters;
        }
    }
}
