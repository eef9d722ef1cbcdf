// Lives, coins, store and purchases, ads, deep links, Facebook and support: one test a job through the
// start's commands on the collection map, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannodex.Start;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    public class ServicesTests : World, IDisposable
    {
        readonly List<string> m_log = new List<string>();

        /// <summary>Each test has its own game server on a free port, so no other run's records reach it.</summary>
        public ServicesTests()
        {
            Host.Log += m_log.Add;
            StartServer();
        }

        public new void Dispose()
        {
            Sony.IapVerification.TestHookVerify = null;
            base.Dispose();
        }

        /// <summary>Boots as the start does, as a returning player of 20 past the first-time steps, and loads the map.</summary>
        void ReachMap(Action<LannodexPlayerData> more = null, int age = 20)
        {
            PlayerPrefs.SetInt("AgeGateKey", age);
            BootGame();
            Assert.True(Host.RunUntil(() => Host.Find("PlayButton") != null, 30f));
            LannodexPlayerData p = Player;
            p.highestLevelCompletedIndex = 2;
            p.lastLevelCompleted = 2;
            p.smurfetteFtueLevelPlayed = true;
            p.completedFtues.Add("lannodex_initial_ftue_play_button");
            more?.Invoke(p);
            LannodexSaveService.Instance.Save(true);
            Assert.True(Host.RunUntil(() => !LannodexSaveService.Instance.isSyncingPlayerData, 30f));
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            if (Host.Find("NewBoosterPopup(Clone)/confirmButton") != null)
                Click("confirmButton");
        }

        void Click(string name)
        {
            Assert.NotNull(Host.Find(name));
            Run("click " + name);
            Run("wait 2");
        }

        /// <summary>Taps the rewards sequence's gift box until it has handed out every reward and closed.</summary>
        void OpenGift()
        {
            Assert.True(Host.RunUntil(() => Host.Find("RewardsSequencePopup(Clone)/m_clickthroughButton") != null, 5f));
            for (int i = 0; i < 8 && Host.Find("RewardsSequencePopup(Clone)/m_clickthroughButton") != null; i++)
                Click("RewardsSequencePopup(Clone)/m_clickthroughButton");
            Assert.Null(Host.Find("RewardsSequencePopup(Clone)/m_clickthroughButton"));
        }

        static LannodexPlayerData Player { get { return LannodexSaveService.Instance.playerData; } }

        const string FirstPack = "com.telbetra.smurfslostvillage.coinpack6"; // the first button: STORE_PRICES_ASCENDING 0 lists the packs from the largest

        [Fact]
        public void StorePurchaseUnpaidAddsNoCoins()
        {
            ReachMap();
            int coins = Player.GetCoins();
            Click("m_coinShopButton");
            Assert.Contains("CoinStorePopup(Clone)", Screen());
            Assert.Contains(m_log, l => l.StartsWith("[Swrve] event iam.shop.opened"));
            Click("CoinPack1");
            Assert.Contains("PurchaseFailPopup(Clone)", Screen());
            Assert.Contains(m_log, l => l.StartsWith("[Swrve] event iam.shop.closedWithoutPurchase"));
            Assert.Equal(coins, Player.GetCoins());
            Assert.Empty(StandInStore.ConfirmedTransactions);
        }

        /// <summary>A paid purchase the verification refuses gives nothing and stays unconfirmed; the next one still goes through:
        /// paid and verified, it adds its coins once.</summary>
        [Fact]
        public void PurchaseRefusedUnverifiedThenNextPurchasePaidAndVerifiedAddsCoinsOnce()
        {
            ReachMap();
            int coins = Player.GetCoins();
            StandInStore.PayNextPurchase("test-receipt");
            Click("m_coinShopButton");
            Click("CoinPack1");
            Assert.Contains("PurchaseFailPopup(Clone)", Screen());
            Assert.Contains(m_log, l => l.Contains("No receipt verification server; refusing " + FirstPack));
            Assert.Equal(coins, Player.GetCoins());
            Assert.Empty(StandInStore.ConfirmedTransactions);

            Click("OkButton");
            StandInStore.PayNextPurchase("test-receipt-2");
            Sony.IapVerification.TestHookVerify = p => p.definition.id == FirstPack;
            Click("m_coinShopButton");
            Click("CoinPack1");
            Run("wait 3");
            Assert.Contains("PurchaseSuccessPopup(Clone)", Screen());
            Assert.Equal(coins + GameConstants.GetCoinQuantityForIap(FirstPack, false), Player.GetCoins());
            Assert.Single(StandInStore.ConfirmedTransactions);
            Run("wait 5");
            Assert.Equal(coins + GameConstants.GetCoinQuantityForIap(FirstPack, false), Player.GetCoins());
        }

        /// <summary>A paid purchase whose delivery did not finish (here: refused by the verification) stays pending at the
        /// store; on the next start the store delivers it again, it is verified and, on the next visit to the map, its coins
        /// arrive once (FulfillUnfulfilledAction).</summary>
        [Fact]
        public void InterruptedPurchaseIsDeliveredOnTheNextMapVisit()
        {
            ReachMap();
            int coins = Player.GetCoins();
            StandInStore.PayNextPurchase("test-receipt");
            Click("m_coinShopButton");
            Click("CoinPack1");
            Assert.Equal(coins, Player.GetCoins());
            Assert.Empty(StandInStore.ConfirmedTransactions);

            // the next start, as a new process: the purchase service's state is a new one
            Host.Reset();
            var purchases = QuameVio.Purchasing.PurchaseService.Instance;
            object fresh = Activator.CreateInstance(purchases.GetType(), true);
            foreach (var field in purchases.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                field.SetValue(purchases, field.GetValue(fresh));
            Sony.IapVerification.TestHookVerify = p => p.definition.id == FirstPack;
            ReachMap();
            Run("wait 2");
            OpenGift();
            Assert.Equal(coins + GameConstants.GetCoinQuantityForIap(FirstPack, false), Player.GetCoins());
            Assert.Single(StandInStore.ConfirmedTransactions);
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Assert.Equal(coins + GameConstants.GetCoinQuantityForIap(FirstPack, false), Player.GetCoins());
        }

        /// <summary>The store's layout by cohort (COINSTORE_LAYOUT_COHORT): A shows the second grid with its first three
        /// packs rotated, B the third, any other the first; the largest pack comes first (STORE_PRICES_ASCENDING 0).</summary>
        [Theory]
        [InlineData("A", "ButtonGrid1/CoinPack2")]
        [InlineData("B", "ButtonGrid2/CoinPack1")]
        [InlineData("CONTROL", "ButtonGrid0/CoinPack1")]
        public void StoreLayoutByCohort(string cohort, string firstPack)
        {
            var strings = (Dictionary<string, string>)typeof(GameConstants).GetField("strings", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            string saved = strings["COINSTORE_LAYOUT_COHORT"];
            strings["COINSTORE_LAYOUT_COHORT"] = cohort;
            try
            {
                ReachMap();
                Click("m_coinShopButton");
                Assert.Equal(1, new[] { "ButtonGrid0", "ButtonGrid1", "ButtonGrid2" }.Count(g => Host.Find(g) != null));
                Click(firstPack);
                Assert.Contains(m_log, l => l.StartsWith("StandInStore: purchase of " + FirstPack + " not paid"));
            }
            finally
            {
                strings["COINSTORE_LAYOUT_COHORT"] = saved;
            }
        }

        // ---- lives ----

        [Fact]
        public void HeartRefillsAsTimePasses()
        {
            ReachMap(p => { p.hearts = 1; p.heartReplenishStartTime = DateTimeOffset.UtcNow.AddMinutes(-10); });
            string screen = Screen();
            Assert.Contains("m_countText \"1\"", screen);
            Assert.Contains("m_timerText \"19:", screen);
            Player.heartReplenishStartTime = DateTimeOffset.UtcNow.AddMinutes(-31);
            Run("wait 1");
            Assert.Contains("m_countText \"2\"", Screen());
            Assert.Equal(2, Player.hearts);
        }

        [Fact]
        public void RefillHeartsWithCoins()
        {
            ReachMap(p => { p.hearts = 1; p.heartReplenishStartTime = DateTimeOffset.UtcNow; });
            int coins = Player.GetCoins();
            Click("m_plusButton");
            Assert.Contains("BuyHeartRefillPopup(Clone)", Screen());
            Click("confirmButton");
            Assert.Equal(5, Player.hearts);
            Assert.Equal(coins - GameConstants.GetInt("HEART_COST"), Player.GetCoins());
            Assert.Contains("PurchaseSuccessPopup(Clone)", Screen());
        }

        [Fact]
        public void RefillWithTooFewCoinsOpensTheStore()
        {
            ReachMap(p => { p.hearts = 0; p.heartReplenishStartTime = DateTimeOffset.UtcNow; });
            Player.AddCoinTransaction("spent", 100 - Player.GetCoins());
            Click("m_plusButton");
            Click("confirmButton");
            Assert.Contains("CoinStorePopup(Clone)", Screen());
            Assert.Equal(0, Player.hearts);
            Assert.Equal(100, Player.GetCoins());
        }

        // ---- rewarded ads ----

        [Fact]
        public void WatchAnAdForCoins()
        {
            ReachMap();
            int coins = Player.GetCoins();
            Assert.True(Host.RunUntil(() => Host.Find("VideoButton") != null, 45f));
            Click("VideoButton");
            OpenGift();
            Assert.InRange(Player.GetCoins() - coins, 50, 149);
            Assert.True(Player.rvLastViewTimeCollection > DateTimeOffset.Now.AddMinutes(-1));
            Assert.Null(Host.Find("VideoButton"));
        }

        /// <summary>The display rules: no video before the player has passed RAD_RULES_CONDITIONS' minimumLevel; a video
        /// for a player under 13 is asked for as child-directed (COPPA).</summary>
        [Theory]
        [InlineData(20, 2, true, "False")]
        [InlineData(10, 2, true, "True")]
        [InlineData(20, -1, false, null)]
        public void AdDisplayRules(int age, int lastLevelCompleted, bool offered, string childDirected)
        {
            ReachMap(p => p.lastLevelCompleted = lastLevelCompleted, age);
            Assert.Equal(offered, Host.RunUntil(() => Host.Find("VideoButton") != null, 45f));
            if (childDirected != null)
                Assert.Contains(m_log, l => l.StartsWith("[Ads] rewarded video loaded") && l.EndsWith("child-directed: " + childDirected + ")"));
            else
                Assert.DoesNotContain(m_log, l => l.StartsWith("[Ads] rewarded video loaded"));
        }

        // ---- deep links ----

        /// <summary>Each link form: coins, boosters, a rewards bundle, the shop, the settings, the support mail, and an offer bought through the store with the
        /// registered SKU prefix, its saved reward cleared once delivered; unpaid it gives nothing.</summary>
        [Fact]
        public void DeepLinkForms()
        {
            ReachMap();
            int coins = Player.GetCoins() + 500;
            Run("deeplink grantCoins-500");
            Run("wait 2");
            Assert.Equal(coins, Player.GetCoins());
            Assert.Contains("PurchaseSuccessPopup(Clone)", Screen());
            Click("closeButton");

            Run("deeplink grantBooster-moreBubbles-2");
            Run("wait 1");
            Assert.Equal(2, Player.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            Click("closeButton");

            Run("deeplink grantRewards-{\"coins\":2000,\"superFill\":1}");
            Run("wait 1");
            OpenGift();
            Assert.Equal(coins + 2000, Player.GetCoins());
            Assert.Equal(1, Player.boosterInventory.GetQuantity(BoosterType.SuperFill));

            Run("deeplink showShop");
            Run("wait 1");
            Assert.Contains("CoinStorePopup(Clone)", Screen());
            Click("closeButton");

            Run("deeplink showSettings");
            Run("wait 1");
            Assert.Contains("SettingsPopup(Clone)", Screen());
            Click("SettingsPopup(Clone)/closeButton");
            Run("deeplink emailSupport");
            Assert.Contains(m_log, l => l.StartsWith("OpenURL: mailto:support@studio.example"));

            Run("deeplink iap-coinpack2-7000");
            Run("wait 2");
            Assert.Contains("PurchaseFailPopup(Clone)", Screen());
            Assert.Equal(coins + 2000, Player.GetCoins());
            Click("OkButton");

            StandInStore.PayNextPurchase("offer-receipt");
            Sony.IapVerification.TestHookVerify = p => p.definition.id == Sony.Iap.kProductPrefix + "coinpack2";
            Run("deeplink iap-coinpack2-7000");
            Run("wait 2");
            OpenGift();
            Assert.Equal(coins + 9000, Player.GetCoins());
            Assert.False(PlayerPrefs.HasKey(Sony.Deeplinks.PlayerPrefsRewardKey + "_" + Sony.Iap.kProductPrefix + "coinpack2"));
            Assert.Single(StandInStore.ConfirmedTransactions);
        }

        /// <summary>The live-ops sale (IAM_SALEBTN_TRIGGER) and the new-location sale show with their Swrve campaigns and count
        /// down; a click shows the campaign's message, whose button buys through the store, which answers unpaid.</summary>
        [Fact]
        public void SaleButtons()
        {
            string sale = "{\"IAM_SALEBTN_TRIGGER\":{\"IAM_SALEBTN_TRIGGER\":\"iam.sale.weekend\",\"PURCHASE_LIMIT\":\"1\",\"SALE_SKU\":\"payersale1\","
                + "\"SALE_ID\":\"weekend1\",\"END_DATE\":\"" + DateTimeOffset.UtcNow.AddHours(30).ToString("o") + "\"}}";
            string campaigns = "{\"iam.sale.weekend\":{\"BuyButton\":\"iap-payersale1-5000\"},\"iam.saleButton-forestLocation\":{\"BuyButton\":\"iap-locationpack1-8000\"}}";
            File.WriteAllText(Path.Combine(DataFolder, "swrve.json"), sale);
            File.WriteAllText(Path.Combine(DataFolder, "campaigns.json"), campaigns);
            using (new Restore(() => GameConstants.iamSaleInfo = null))
            using (new Env(("LANNODEX_SWRVE_RESOURCES", Path.Combine(DataFolder, "swrve.json")), ("LANNODEX_SWRVE_CAMPAIGNS", Path.Combine(DataFolder, "campaigns.json"))))
            {
                ReachMap(p => { p.NewLocationIdForSale = "forestLocation"; p.NewLocationSaleEndTime = DateTime.UtcNow.AddHours(2).Ticks; });
                int coins = Player.GetCoins();
                string screen = Screen();
                Assert.Matches("timerLabel \"29:5[0-9]:[0-9][0-9]\"", screen);
                Assert.Matches("m_timerLabel \"1:5[0-9]:[0-9][0-9]\"", screen);
                foreach (var (button, sku) in new[] { ("SaleButton", "payersale1"), ("m_saleButton", "locationpack1") })
                {
                    Click(button);
                    Assert.Equal(Sony.IAMState.DISPLAYED, Sony.IAM.InAppMessageStatus);
                    Click("SwrveMessage/BuyButton");
                    Assert.Contains(m_log, l => l == "StandInStore: purchase of " + Sony.Iap.kProductPrefix + sku + " not paid (UserCancelled)");
                    Assert.Contains("PurchaseFailPopup(Clone)", Screen());
                    Click("OkButton");
                }
                Assert.Equal(coins, Player.GetCoins());
                Assert.Equal(Sony.IAMState.IDLE, Sony.IAM.InAppMessageStatus);
            }
        }

        // ---- Facebook ----

        /// <summary>Settings for one test, restored after.</summary>
        sealed class Env : IDisposable
        {
            readonly (string, string)[] m_saved;

            public Env(params (string name, string value)[] values)
            {
                m_saved = values.Select(v => (v.name, Environment.GetEnvironmentVariable(v.name))).ToArray();
                foreach (var (name, value) in values)
                    Environment.SetEnvironmentVariable(name, value);
            }

            public void Dispose()
            {
                foreach (var (name, value) in m_saved)
                    Environment.SetEnvironmentVariable(name, value);
            }
        }

        /// <summary>A remote constant (Swrve resource) for one test: the resources file and the setting naming it; the value
        /// the process keeps is put back after.</summary>
        IDisposable RemoteConstant(string key, int value)
        {
            var ints = (Dictionary<string, int>)typeof(GameConstants).GetField("ints", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            int saved = ints[key];
            string resources = Path.Combine(DataFolder, "swrve.json");
            File.WriteAllText(resources, "{\"" + key + "\":{\"" + key + "\":\"" + value + "\"}}");
            var env = new Env(("LANNODEX_SWRVE_RESOURCES", resources));
            return new Restore(() => { env.Dispose(); ints[key] = saved; });
        }

        sealed class Restore : IDisposable
        {
            readonly Action m_restore;
            public Restore(Action restore) { m_restore = restore; }
            public void Dispose() { m_restore(); }
        }

        static string FacebookLabel()
        {
            return Host.Find("m_facebookButton/Label").GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>From the map's settings: the Facebook button's state, log in with the test account, the one-time reward
        /// (a remote constant), the map reloaded with the account's data; log out.</summary>
        [Fact]
        public void LogInWithFacebookAndOut()
        {
            using (RemoteConstant("FACEBOOK_CONNECT_REWARD2", 1000))
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player")))
            {
                ReachMap();
                int coins = Player.GetCoins();
                Click("SettingsButton");
                Assert.Equal("Connect", FacebookLabel());
                Click("m_facebookButton");
                Run("wait 3");
                Assert.True(FbService.instance.IsLoggedIn);
                Assert.Contains("FacebookLoginRewardPopup(Clone)", Screen());
                Click("FacebookLoginRewardPopup(Clone)/closeButton");
                Assert.Equal(coins + 1000, Player.GetCoins());
                Assert.True(Player.earnedFacebookIncent);
                Assert.Contains(m_log, l => l.Contains("[LoadingScreenLoader] Loading levelName Collection"));
                Run("wait 5");
                Assert.Equal("1001", Player.facebookId);

                Click("SettingsButton");
                Assert.Equal("Log Out", FacebookLabel());
                Click("m_facebookButton");
                Assert.False(FbService.instance.IsLoggedIn);
                Assert.Equal("Connect", FacebookLabel());
            }
        }

        /// <summary>From the title: the Facebook button shows for a player of 13 or over (its label Connect, the gift), the login's one-time reward,
        /// then on to play; the button hides once logged in.</summary>
        [Fact]
        public void LogInWithFacebookFromTheTitle()
        {
            using (RemoteConstant("FACEBOOK_CONNECT_REWARD2", 1000))
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player")))
            {
                BootGame();
                Assert.True(Host.RunUntil(() => Host.Find("OkayButton") != null, 10f));
                Click("Number2");
                Click("Number0");
                Click("OkayButton");
                Assert.True(Host.RunUntil(() => Host.Find("FacebookButton") != null, 30f));
                Assert.Contains("FacebookButton\n    Label \"Connect\"\n    GiftIcon", Screen());
                int coins = Player.GetCoins();
                Click("FacebookButton");
                Run("wait 3");
                Click("FacebookLoginRewardPopup(Clone)/closeButton");
                Assert.Equal(coins + 1000, Player.GetCoins());
                Assert.True(FbService.instance.IsLoggedIn);
                Assert.Null(Host.Find("FacebookButton"));
                Assert.Contains(m_log, l => l.StartsWith("[LoadingScreenLoader] Loading levelName"));
            }
        }

        /// <summary>No internet, as the game's screens report it: the popup service's handler opens the no-internet popup, and
        /// closing it hands on to the caller.</summary>
        [Fact]
        public void NoInternetOpensItsPopupAndClosingItHandsOn()
        {
            ReachMap();
            bool closed = false;
            NetworkServiceErrorHandler.CallGenericNoInternetEvent(() => closed = true);
            Run("wait 2");
            Click("FbNoInternetPopup(Clone)/closeButton");
            Assert.True(closed);
        }

        // ---- friends and lives ----

        /// <summary>Logged in with the test account (from the map's settings; the map reloads).</summary>
        void LogIn()
        {
            Click("SettingsButton");
            Click("m_facebookButton");
            Run("wait 6");
            Assert.True(FbService.instance.IsLoggedIn);
        }

        /// <summary>Send a life to a friend from the mailbox (a Facebook request "SentLife"), then collect one a friend sent.</summary>
        [Fact]
        public void SendAndCollectLives()
        {
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player")))
            {
                Facebook.Unity.FacebookStandIn.AddFriend("2002", "Friend Two");
                ReachMap(p => { p.hearts = 3; p.heartReplenishStartTime = DateTimeOffset.UtcNow; });
                LogIn();
                Click("m_mailButton");
                Click("MailboxPopup(Clone)/m_sendButton");
                Click("FriendToggle");
                Click("SendLivesButton");
                Assert.Contains(Facebook.Unity.FacebookStandIn.AppRequests, r => (string)r["data"] == "SentLife");

                Facebook.Unity.FacebookStandIn.AddAppRequest("2002", "Friend Two", "A life for you", "SentLife");
                Run("scene " + CollectionScene.Name);
                Run("wait 6");
                Click("m_mailButton");
                Click("MailButton");
                Assert.Equal(4, Player.hearts);
                Assert.True(Player.recentHeartsRecieved["2002"] > DateTimeOffset.Now);
            }
        }

        /// <summary>Friends named by the settings, as the start has them: a friend's run left a request for lives and a life in
        /// the shared requests file; the mailbox answers the one and collects the other, and asking for lives reaches the friend.</summary>
        [Fact]
        public void LivesWithTheSettingsFriends()
        {
            string requests = Path.Combine(DataFolder, "fb-requests.json");
            var friend = new Dictionary<string, object> { { "id", "2002" }, { "name", "Friend Two" } };
            File.WriteAllText(requests, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { "RequestLife", "SentLife" }.Select((data, i) => new Dictionary<string, object>
                { { "id", "friend-request-" + i }, { "from", friend }, { "to", new[] { "1001" } }, { "message", data }, { "data", data } })));
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player"), ("LANNODEX_FB_FRIENDS", "2002:Friend Two"), ("LANNODEX_FB_REQUESTS", requests)))
            {
                ReachMap(p => { p.hearts = 3; p.heartReplenishStartTime = DateTimeOffset.UtcNow; });
                LogIn();
                Click("m_mailButton");
                Click("MailButton");
                Click("MailButton");
                Assert.Equal(4, Player.hearts);
                Click("MailboxPopup(Clone)/closeButton");
                Click("HeartCounter/m_plusButton");
                Click("m_requestButton");
                // the two received are gone; the answer and the ask went to the friend
                var kept = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(requests));
                Assert.Equal(new[] { "SentLife", "RequestLife" }, kept.Select(r => (string)r["data"]));
                Assert.All(kept, r => Assert.Equal("2002", (string)r["to"][0]));
            }
        }

        /// <summary>A friend's push: a life sent from the mailbox reaches the push service for the friend's phone, whose Swrve id
        /// the friend's own sync kept in its record (merged with the server's, not dropped); the game sends no push key.</summary>
        [Fact]
        public void LifeSentPushesToTheFriend()
        {
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player"), ("LANNODEX_FB_FRIENDS", "2002:Friend Two")))
            {
                ReachMap();
                LogIn();
                string players = Path.Combine(DataFolder, "server", "players");
                var record = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(players, "1001.json")));
                string swrveId = (string)record["playerdata"]["swrveIds"][0];
                record["playerid"] = record["facebookId"] = record["playerdata"]["facebookId"] = record["playerdata"]["playerId"] = "2002";
                File.WriteAllText(Path.Combine(players, "2002.json"), record.ToString());
                Click("m_mailButton");
                Click("MailboxPopup(Clone)/m_sendButton");
                Click("FriendToggle");
                Click("SendLivesButton");
                Run("wait 2");
                string pushes = File.ReadAllText(Path.Combine(DataFolder, "server", "pushes.txt"));
                Assert.Contains("user=" + Uri.EscapeDataString(swrveId), pushes);
                Assert.DoesNotContain("push_key", pushes);
            }
        }

        /// <summary>The friends' leaderboard (the player and a friend, from the game's server), the friend's info, the friend's
        /// village read only (the "CollectionFriend" scene), and back to the map, where the leaderboard opens again.</summary>
        [Fact]
        public void LeaderboardAndAFriendsVillage()
        {
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player"), ("LANNODEX_FB_FRIENDS", "2002:Friend Two")))
            {
                ReachMap();
                LogIn();
                // the friend's record on the game's server: this player's, further on
                string players = Path.Combine(DataFolder, "server", "players");
                var record = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(players, "1001.json")));
                record["playerid"] = record["facebookId"] = record["playerdata"]["facebookId"] = "2002";
                record["playerdata"]["highestLevelCompletedIndex"] = 7;
                File.WriteAllText(Path.Combine(players, "2002.json"), record.ToString());

                Click("LeaderboardButton");
                Assert.Matches("LeaderboardItem\\(Clone\\)\\s+m_rankText \"1\"\\s+m_nameText \"Friend\"\\s+m_levelText \"8\"", Screen());
                Click("LeaderboardItem(Clone)/m_button");
                Assert.Contains("m_userName \"Friend\"", Screen());
                Click("m_homeButton");
                Run("wait 5");
                Assert.Equal(ServicesFriendScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                Assert.Contains("PlacematNpc-PapaMivilin", Screen());
                Click("BackButton");
                Run("wait 5");
                Assert.Equal(CollectionScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // the leaderboard opened again on the map (before the map's pending event popup)
                Assert.Equal(2, m_log.Count(l => l.StartsWith("[DeltaDNA] basicEvent {\"elementName\":\"collection_leaderboard\"")));
            }
        }

        /// <summary>Once per friend per day: a friend just sent a life is not offered again, and a second life from a friend
        /// whose life was accepted today stays out of the mailbox (kept and checked by the friend's id).</summary>
        [Fact]
        public void LivesOncePerFriendPerDay()
        {
            using (new Env(("LANNODEX_FB_USER_ID", "1001"), ("LANNODEX_FB_USER_NAME", "Test Player")))
            {
                Facebook.Unity.FacebookStandIn.AddFriend("2002", "Friend Two");
                ReachMap(p => { p.hearts = 3; p.heartReplenishStartTime = DateTimeOffset.UtcNow; p.recentHeartsRecieved["2002"] = DateTimeOffset.Now.AddHours(20); });
                LogIn();
                Click("m_mailButton");
                Click("MailboxPopup(Clone)/m_sendButton");
                Click("FriendToggle");
                Click("SendLivesButton");
                Click("m_mailButton");
                Click("MailboxPopup(Clone)/m_sendButton");
                Assert.Null(Host.Find("FriendToggle"));

                Facebook.Unity.FacebookStandIn.AddAppRequest("2002", "Friend Two", "A life for you", "SentLife");
                Run("scene " + CollectionScene.Name);
                Run("wait 6");
                Click("m_mailButton");
                Assert.Null(Host.Find("MailButton"));
            }
        }

        // ---- support ----

        /// <summary>Support from the settings: the help center (USE_ZENDESK_CLIENT 1), tickets written and kept, each listed
        /// once, the tickets tab's mail link.</summary>
        [Fact]
        public void ContactSupport()
        {
            ReachMap();
            Click("SettingsButton");
            Click("m_supportButton");
            Assert.NotNull(Host.Find("ZDKUI/HelpCenter"));
            Click("NewTicketButton");
            Run("type TicketInput The game is great");
            Click("TicketSendButton");
            Assert.NotNull(Host.Find("Tickets/Btn - The game is great"));
            Click("NewTicketButton");
            Run("type TicketInput Thanks");
            Click("TicketSendButton");
            Assert.Equal(new[] { "Btn - The game is great", "Btn - Thanks" }, Host.Find("Tickets").transform.Cast<Transform>().Select(t => t.name));
            Click("TicketsButton");
            Assert.Contains(m_log, l => l.StartsWith("OpenURL: mailto:support@studio.example"));
            Click("ZDKUI/HelpCenter/CloseButton");
            Assert.Null(Host.Find("ZDKUI/HelpCenter"));
        }

        /// <summary>The help center's articles (the example file beside the Zendesk stand-in): a category, its section and an
        /// article that opens as text and goes back to the list.</summary>
        [Fact]
        public void HelpCenterOpensAnArticle()
        {
            ReachMap();
            Click("SettingsButton");
            Click("m_supportButton");
            string screen = Screen();
            Assert.Contains("Lbl \"Playing\"", screen);
            foreach (string words in new[] { "Close", "Help Center", "My Tickets", "Back", "New Ticket", "Send" })
                Assert.Contains("Lbl \"" + words + "\"", screen);
            Click("Articles/Content - Playing/Content - Hearts/Btn - How do I get more hearts?");
            Assert.Contains("ArticleText(Clone) \"A heart comes back every 30 minutes, up to 5.\nFriends can send you hearts: Settings > Facebook.", Screen());
            Assert.NotInRange(Host.Find("ArticleListPanel").transform.localPosition.x, -1f, 1f);
            Click("ArticleBackButton");
            Assert.InRange(Host.Find("ArticleListPanel").transform.localPosition.x, -1f, 1f);
        }

        [Fact]
        public void SupportByMailWithoutTheZendeskClient()
        {
            using (RemoteConstant("USE_ZENDESK_CLIENT", 0))
            {
                ReachMap();
                Click("SettingsButton");
                Click("m_supportButton");
                Assert.Contains(m_log, l => l.StartsWith("OpenURL: mailto:gamesupport@helpdesk.example"));
                Assert.Null(Host.Find("ZDKUI/HelpCenter"));
            }
        }

        // ---- rules ----

        /// <summary>One heart per HEART_REGEN_TIME (30 min) up to HEART_LIMIT (5), the part-way time kept; extra hearts on
        /// top; spending from full starts the timer; the unlimited booster makes playing free and shows ∞.</summary>
        [Fact]
        public void HeartRefillTimingAndCap()
        {
            DateTimeOffset start = DateTimeOffset.UtcNow.AddMinutes(-95);
            ReachMap(p => { p.hearts = 1; p.heartReplenishStartTime = start; });
            var hearts = UnityEngine.Object.FindObjectOfType<QuameVio.ExampleProject.HeartService>();
            Assert.Equal(4, hearts.heartsRemaining);
            Run("wait 1");
            Assert.Equal(4, Player.hearts);
            Assert.Equal(start.AddMinutes(90), Player.heartReplenishStartTime);
            Assert.InRange(hearts.timeUntilNextHeart.Value.TotalMinutes, 24.9, 25.1);

            Player.heartReplenishStartTime = DateTimeOffset.UtcNow.AddHours(-10);
            Assert.Equal(5, hearts.heartsRemaining);
            Assert.Null(hearts.timeUntilNextHeart);
            hearts.AddExtraHeart(2);
            Assert.Equal(7, hearts.heartsRemaining);
            Assert.True(hearts.RemoveHeart());
            Assert.Equal(4, Player.hearts);
            Assert.InRange(hearts.timeUntilNextHeart.Value.TotalMinutes, 29.9, 30);

            Player.hearts = 0;
            Player.extraHearts = 0;
            Assert.False(hearts.HasHearts);
            hearts.GrantUnlimitedHeartsBooster(TimeSpan.FromHours(1));
            Assert.True(hearts.HasHearts);
            Run("wait 1");
            string screen = Screen();
            Assert.Contains("m_unlimitedIcon", screen);
            Assert.Contains("m_countText \"\"", screen);
        }

        /// <summary>The balance is the ledger's sum, never below zero, a gain after a deficit pardons it.</summary>
        [Fact]
        public void CoinBalanceIsTheLedgersSumNeverBelowZero()
        {
            var p = new LannodexPlayerData();
            p.AddCoinTransaction("a", 1000);
            p.AddCoinTransaction("b", -1500);
            Assert.Equal(0, p.GetCoins());
            p.AddCoinTransaction("c", 200);
            Assert.Equal(200, p.GetCoins());
        }
    }
}
