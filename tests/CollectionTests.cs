// The collection map ("Collection" scene): one test a job through the start's commands, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using Lannodex.Start;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>
    /// Drives the collection map through boot, save edits and text commands. Each test records the
    /// log lines so it can assert on exact messages, such as the loading of the gameplay scene.
    /// </summary>
    public class CollectionTests : World, IDisposable
    {
        /// <summary>
        /// A list of whole lines, so Assert.Contains on it matches one complete line rather than a
        /// substring.
        /// </summary>
        readonly List<string> m_log = new List<string>();

        public CollectionTests()
        {
            // The method group m_log.Add is subscribed here. Dispose removes it with an equal
            // delegate, built from the same target and method.
            Host.Log += m_log.Add;
        }

        void IDisposable.Dispose()
        {
            Host.Log -= m_log.Add;
            // An explicitly implemented interface member cannot be called by its simple name. This
            // call therefore goes to the Dispose inherited from World, not back into this method.
            Dispose();
        }

        /// <summary>Boots, makes the SonyInitializer boot object if the title scene did not, loads the map.</summary>
        void ReachMap(Action<LannodexPlayerData> player = null)
        {
            // The order matters: boot, make the boot object, run one second, apply the save edits,
            // then load the map. The edits therefore land after booting and before the map reads
            // them.
            BootGame();
            MakeSonyInitializer();
            Host.Run(1f);
            player?.Invoke(LannodexSaveService.Instance.playerData);
            Run("scene " + CollectionScene.Name);
            // Six seconds give the map time to load and show its first popups before the tests
            // look at the screen.
            Run("wait 6");
        }

        /// <summary>The title scene's boot object (branch "title") if no scene made it: only what the map's code reads.</summary>
        internal static void MakeSonyInitializer()
        {
            // Returns at once if an initializer already exists, so repeated calls, or a title
            // scene that made one, never produce a second.
            if (UnityEngine.Object.FindObjectOfType<Sony.SonyInitializer>() != null)
                return;
            var go = new GameObject("SonyInitializer");
            // The extra child object carries its own component, parented under the boot object.
            new GameObject("Swrve").AddComponent<SwrveComponent>().transform.SetParent(go.transform);
            go.AddComponent<Sony.SonyLog>();
            go.AddComponent<GameConstants>();
            go.AddComponent<Sony.Analytics>();
            go.AddComponent<Sony.Advertising>();
            go.AddComponent<Sony.SonyUtility>();
            go.AddComponent<Sony.Deeplinks>();
            go.AddComponent<Sony.IapVerification>();
            go.AddComponent<Sony.IAM>();
            go.AddComponent<Sony.LocalNotifications>();
            // The initializer component is added after all the others on the same object.
            go.AddComponent<Sony.SonyInitializer>();
        }

        /// <summary>A returning player who has completed level `levelIndex + 1` and seen the first-time steps.</summary>
        static Action<LannodexPlayerData> Returning(int levelIndex, Action<LannodexPlayerData> more = null)
        {
            // The returned action applies the base edits first and then runs `more`, so `more` can
            // override any of them.
            return p =>
            {
                p.highestLevelCompletedIndex = levelIndex;
                p.smurfetteFtueLevelPlayed = true;
                p.completedFtues.Add("lannodex_initial_ftue_play_button");
                more?.Invoke(p);
            };
        }

        void Click(string name)
        {
            // Asserting that the object exists first makes a wrong name fail here with a clear
            // message. Every click is followed by a three-second wait.
            Assert.NotNull(Host.Find(name));
            Run("click " + name);
            Run("wait 3");
        }

        /// <summary>
        /// Reads the singleton on each access, so after Host.Reset it returns the new save data
        /// rather than a stale object.
        /// </summary>
        static LannodexPlayerData Player { get { return LannodexSaveService.Instance.playerData; } }

        [Fact]
        public void ReachTheMap()
        {
            ReachMap(Returning(2));
            string screen = Screen();
            Assert.Contains("PlacematNpc-PapaMivilin", screen);
            // Completed index 2 means level 3 is done, so the next level shown is "4".
            Assert.Contains("m_levelText \"4\"", screen);
            Assert.Contains("m_countText \"5\"", screen);
            Assert.Contains("m_rewardImage [brainy_bubble]", screen);
            Assert.Contains("NewBoosterPopup", screen);
            // Host.Find returns null here because no challenge is running.
            Assert.Null(Host.Find("ChallengeModeHud"));   // Hefty's challenge HUD only while a challenge runs
        }

        /// <summary>SuperFill and SuperFillInLevel unlock after the same level: the map's unlock popup names SuperFill
        /// (BoosterDatabase keeps one booster a level, the last listed; the popup has no key for SuperFillInLevel).</summary>
        [Fact]
        public void LevelTenCompletedShowsTheSuperFillUnlock()
        {
            // Index 9 means level 10 is done.
            ReachMap(Returning(9));
            // the map's earlier popups first (boosters credited, the forest location)
            for (int i = 0; i < 4 && QuameVio.Popups.NewPopupService.Instance.activePopup is Component front && !(front is NewBoosterUnlockedPopup); i++)
                Click(front.name + (Host.Find(front.name + "/OkButton") != null ? "/OkButton" : "/confirmButton"));
            Assert.Contains("m_boosterText \"Super Fill\"", Screen());
        }

        [Fact]
        public void PlayFromTheMap()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            Click("m_playButton");
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
            // The configured level index is 3, one past the completed index 2.
            Assert.Equal(3, QuameVio.BubbleShooter.BaseGameInitializer.GetLevelConfiguration<int>("levelIndex"));
        }

        [Fact]
        public void PlayWithoutHeartsOpensNoHeartsPopup()
        {
            // Zero hearts, with the replenish clock started now, so no heart can come back before
            // the play button is pressed.
            ReachMap(Returning(2, p => { p.hearts = 0; p.heartReplenishStartTime = DateTimeOffset.UtcNow; }));
            Click("confirmButton");
            Click("m_playButton");
            Assert.Contains("NoHeartsPopup", Screen());
            // The loading line is absent, so the level never started.
            Assert.DoesNotContain("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
            Click("NoHeartsPopup(Clone)/closeButton");
            Assert.DoesNotContain("NoHeartsPopup", Screen());
        }

        [Fact]
        public void CollectCharacterAfterItsMissionLevel()
        {
            // the remote constant that starts a new location's sale (Swrve resources)
            string resources = Path.Combine(DataFolder, "SwrveResources.json");
            // The resources file is written into DataFolder, and the environment variable points
            // the game at it.
            File.WriteAllText(resources, "{\"LOCATION_SALE_TIME\": {\"LOCATION_SALE_TIME\": \"48\"}}");
            string before = Environment.GetEnvironmentVariable("LANNODEX_SWRVE_RESOURCES");
            Environment.SetEnvironmentVariable("LANNODEX_SWRVE_RESOURCES", resources);
            try
            {
                CollectCharacter();
            }
            finally
            {
                // Restoring in finally runs even when CollectCharacter throws. If the variable was
                // unset before, `before` is null, and setting null removes it again.
                Environment.SetEnvironmentVariable("LANNODEX_SWRVE_RESOURCES", before);
            }
        }

        void CollectCharacter()
        {
            // The pending award, pending dialogue and current mission are set, so the map starts
            // this character's unlock as soon as it opens.
            ReachMap(Returning(4, p => { p.missionNpcNotYetAwarded = "brainy"; p.MissionNpcDialogNotYetSpoken = "brainy"; p.currentMissionId = "FindBrainy"; }));
            Click("confirmButton");
            Assert.Contains("CinematicPopup", Screen());
            Run("tap 540 960");
            Run("wait 2");
            Assert.Contains("m_mivilinBubbleImage [brainy_bubble]", Screen());
            Click("m_unlockButton");
            Run("wait 3");
            string screen = Screen();
            Assert.Contains("PlacematNpc-brainy", screen);
            Assert.Contains("brainy", Player.unlockedNPCs);
            Assert.Contains(Player.placematPositions.npcs, n => n.npcId == "brainy" && n.location == "villageLocation");
            // the next mission's goal, and the new location its level reached
            Assert.Contains("m_rewardImage [clumsy_bubble]", screen);
            Assert.Contains("NewLocationPopup", screen);
            Click("OkButton");
            Assert.Contains("forestLocation", Player.UnlockedCollectionLocations);
            Assert.Equal("forestLocation", Player.NewLocationIdForSale);
            // NewLocationSaleEndTime is read as DateTime ticks and must lie in the future.
            Assert.True(new DateTime(Player.NewLocationSaleEndTime) > DateTime.UtcNow);

            // kept after a restart
            Host.Reset();
            // ReachMap with no edits makes the map run on the saved data alone.
            ReachMap();
            screen = Screen();
            Assert.Contains("PlacematNpc-brainy", screen);
            Assert.Contains("m_rewardImage [clumsy_bubble]", screen);
            Assert.DoesNotContain("MivilinUnlockPopup", screen);
        }

        [Fact]
        public void WonMissionLevelGivesItsCharacter()
        {
            // A server is started before the level, because the win's sync merges the save with
            // the server copy.
            StartServer(); // the win's sync merges the save with the server's
            ReachMap(Returning(1));
            Click("m_playButton");
            Click("LevelInfoPopup(Clone)/confirmButton");
            // The same press, drag and release that Shoot uses in the gameplay tests.
            Run("press 540 288"); Run("drag 240 1500"); Run("release 240 1500");
            Run("wait 10");
            Click("MissionTallyPopup(Clone)/m_collectButtonParent/m_collectButton");
            Run("wait 10");
            // the timed events' popups the server's CDN starts come first, then the character's dialogue
            bool dialogue = false;
            // Works through at most eight popups until the unlock popup is active. With no popup
            // it waits, a cinematic is tapped through and recorded, and any other popup is closed
            // with m_OKButton or closeButton.
            for (int i = 0; i < 8 && !(QuameVio.Popups.NewPopupService.Instance.activePopup is MivilinUnlockPopup); i++)
            {
                var popup = QuameVio.Popups.NewPopupService.Instance.activePopup as Component;
                if (popup == null)
                    Run("wait 2");
                else if (popup is CinematicPopup)
                {
                    dialogue = true;
                    Run("tap 540 960");
                    Run("wait 2");
                }
                else
                    Click(popup.name + (Host.Find(popup.name + "/m_OKButton") != null ? "/m_OKButton" : "/closeButton"));
            }
            // The character's dialogue must have been seen on the way to the unlock popup.
            Assert.True(dialogue);
            Assert.Contains("m_mivilinBubbleImage [hefty_bubble]", Screen());
            Click("m_unlockButton");
            Run("wait 3");
            Assert.Contains("PlacematNpc-hefty", Screen());
            Assert.Contains("hefty", Player.unlockedNPCs);
        }

        [Fact]
        public void ClaimDailyGift()
        {
            // The last award was a day ago with a streak of 2. Claiming continues the streak to 3
            // and adds 50 coins.
            ReachMap(Returning(2, p => { p.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-1); p.dailyGiftStreak = 2; }));
            int coins = Player.GetCoins();
            Click("confirmButton");
            Assert.Contains("m_boosterQuantityText \"50\"", Screen());
            Click("m_openButton");
            Click("m_confirmButton");
            Assert.Contains("DailyGiftCalendarPopup", Screen());
            Click("closeButton");
            Assert.Equal(3, Player.dailyGiftStreak);
            Assert.Equal(coins + 50, Player.GetCoins());
            // Once today's gift has been claimed, GetDailyGiftDay returns null.
            Assert.Null(Player.GetDailyGiftDay());
        }

        [Fact]
        public void DailyGiftStreakByDay()
        {
            var p = new LannodexPlayerData();
            // A fresh save has never been awarded anything, so its gift day is 0.
            Assert.Equal(0, p.GetDailyGiftDay());
            p.dailyGiftStreak = 4;
            p.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
            // The gift was already awarded today, so there is no day to claim.
            Assert.Null(p.GetDailyGiftDay());
            p.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-1);
            // Awarded yesterday with a streak of 4, so the streak continues to day 5.
            Assert.Equal(5, p.GetDailyGiftDay());
            p.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-3);
            // Three days since the last award resets the streak, and the next claim is day 1.
            Assert.Equal(1, p.GetDailyGiftDay());
            Assert.Equal(PrizeBoxType.Bronze, RewardSystem.GetBoxTypeForDay(4));
            Assert.Equal(PrizeBoxType.Silver, RewardSystem.GetBoxTypeForDay(5));
            Assert.Equal(PrizeBoxType.Gold, RewardSystem.GetBoxTypeForDay(7));
            // Day 8 gives Bronze again, the same as day 4.
            Assert.Equal(PrizeBoxType.Bronze, RewardSystem.GetBoxTypeForDay(8));
        }

        [Fact]
        public void OpenCoinBags()
        {
            ReachMap(Returning(2, p =>
            {
                // The single-coin spawn time is stored two days in the past as DateTimeOffset
                // text, and 20 extra bag coins are set.
                SecurePlayerPrefs.SetString("SingleCoinsLastSpawned", DateTimeOffset.Now.AddDays(-2).ToString());
                SecurePlayerPrefs.SetInt("ExtraBagCoins", 20);
            }));
            Click("confirmButton");
            NpcPlacematData papa = Array.Find(Player.placematPositions.npcs, n => n.npcId == "PapaMivilin");
            Assert.True(papa.HasCoinBag);
            // The bag's coins must lie between 10 and 40.
            Assert.InRange(papa.CoinsInBag, 10, 40);
            int coins = Player.GetCoins();
            Click("CoinBag(Clone)");
            Assert.Contains("m_coinBagCountText \"+" + papa.CoinsInBag + "\"", Screen());
            Run("wait 6");
            Assert.Equal(coins + papa.CoinsInBag, Player.GetCoins());
            // `papa` was read before the click, so the bag flag is looked up again from the save.
            Assert.False(Array.Find(Player.placematPositions.npcs, n => n.npcId == "PapaMivilin").HasCoinBag);
        }

        [Fact]
        public void CoinBagsShowWithMoreBagsThanTheMaximum()
        {
            ReachMap(Returning(2, p =>
            {
                var npcs = new List<NpcPlacematData>(p.placematPositions.npcs);
                // Each entry is read, edited and written back into the list before the array is
                // rebuilt at 764.
                for (int i = 0; i < npcs.Count; i++) { var n = npcs[i]; n.HasCoinBag = true; n.CoinsInBag = 5; npcs[i] = n; }
                for (int i = 0; i < 11; i++)
                    npcs.Add(new NpcPlacematData("hefty-" + i, "hefty", "INVENTORY", new int2(0)) { HasCoinBag = true, CoinsInBag = 5 });
                p.placematPositions.npcs = npcs.ToArray();
            }));
            Click("confirmButton");
            Assert.Contains("CoinBag(Clone)", Screen());
        }

        /// <summary>
        /// Arrays have a fixed length, so the npcs array is rebuilt with the new entry. The entry
        /// sits in INVENTORY at tile (0) and is also unlocked.
        /// </summary>
        static void AddToInventory(LannodexPlayerData p, string npcId)
        {
            var npcs = new List<NpcPlacematData>(p.placematPositions.npcs);
            npcs.Add(new NpcPlacematData(npcId, npcId, "INVENTORY", new int2(0)));
            p.placematPositions.npcs = npcs.ToArray();
            p.unlockedNPCs.Add(npcId);
        }

        static NpcPlacematData Placed(string npcId)
        {
            return Array.Find(Player.placematPositions.npcs, n => n.npcId == npcId);
        }

        [Fact]
        public void PlaceAndStoreCharacter()
        {
            ReachMap(Returning(4, p => AddToInventory(p, "hefty")));
            Click("confirmButton");
            Click("m_lannodexTabButton");
            Assert.Contains("NpcItemView(Clone)", Screen());
            // only the stored character can be placed, not the locked ones
            Assert.Single(UnityEngine.Object.FindObjectsOfType<NpcItemView>(), v => v.transform.Find("m_placeButton").gameObject.activeSelf);
            Click("m_placeButton");
            Assert.Contains("PlacematNpc-hefty", Screen());
            Assert.Equal("villageLocation", Placed("hefty").location);

            // kept when the map is loaded again
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Assert.Contains("PlacematNpc-hefty", Screen());

            Click("PlacematNpc-hefty");
            Click("PlacematNpc-hefty/m_storeButton");
            Assert.DoesNotContain("PlacematNpc-hefty", Screen());
            // Storing a placed character sets its location back to INVENTORY.
            Assert.Equal("INVENTORY", Placed("hefty").location);
        }

        [Fact]
        public void CharacterAtTheGridEdgeStaysOnTheGrid()
        {
            ReachMap(Returning(4, p =>
            {
                var npcs = new List<NpcPlacematData>(p.placematPositions.npcs);
                // The character starts at tile (39, 27). The assertion at 820 expects it moved
                // inward to (38, 26).
                npcs.Add(new NpcPlacematData("hefty", "hefty", "villageLocation", new int2(39, 27)));
                p.placematPositions.npcs = npcs.ToArray();
                p.unlockedNPCs.Add("hefty");
                // Marking tile spaces as assigned lets the map keep the given tile rather than
                // assign new ones.
                p.placematPositions.TileSpacesHaveBeenAssigned = true;
                QuameVio.BubbleShooter.InputLocker.allowedInputs = QuameVio.BubbleShooter.InputLocker.Inputs.PLAY_LEVEL;   // no walking
            }));
            // InputLocker is static, so it is reset here. Otherwise the restricted inputs would
            // carry over into later tests.
            QuameVio.BubbleShooter.InputLocker.Reset();
            Assert.Equal(new int2(38, 26), Placed("hefty").tilePosition);
        }

        [Fact]
        public void MissionGoalPopupAndPane()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            Click("MissionGoalHud/m_button");
            Assert.Contains("m_rewardImage [brainy_bubble]", Screen());
            Assert.Contains("MissionText \"Beat level 5 to complete your mission!\"", Screen());
            Click("m_missionTabButton");
            string screen = Screen();
            Assert.Contains("m_objectiveImage [brainy_bubble]", screen);
            // The mission pane's play button shows level "4", the next level after completed index
            // 2.
            Assert.Contains("m_playButtonText \"4\"", screen);
            Click("MissionGoalPopup(Clone)/confirmButton");
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
            Assert.Equal("FindBrainy", Player.currentMissionId);
        }

        [Fact]
        public void MissionsFollowLevels()
        {
            ReachMap(Returning(0));
            MissionService missions = UnityEngine.Object.FindObjectOfType<MissionService>();
            var current = new List<string>();
            var ending = new List<string>();
            // Samples the ten indexes from -1 to 8. The mission ending at an index is the one that
            // was current at the index before it; for example FindHefty is current up to 1 and
            // ends at 2.
            for (int index = -1; index < 9; index++)
            {
                Player.highestLevelCompletedIndex = index;
                current.Add(missions.GetCurrentMissionInfo()?.missionId);
                ending.Add(missions.GetMissionJustEnding()?.missionId);
            }
            Assert.Equal(new[] { "FindHefty", "FindHefty", "FindHefty", "FindBrainy", "FindBrainy", "FindClumsy", "FindClumsy", "FindClumsy", "FindClumsy", null }, current);
            Assert.Equal(new[] { "FindSmurfette", null, null, "FindHefty", null, "FindBrainy", null, null, "FindClumsy", null }, ending);
            // The loop leaves the index at 8, where no mission is left. At index 3 there are more.
            Assert.False(missions.HasMoreMissions());
            Player.highestLevelCompletedIndex = 3;
            Assert.True(missions.HasMoreMissions());
        }

        /// <summary>The decorations tab is locked until the purchase FTUE after level 10 (DecorationPurchaseFTUEAction):
        /// the free pink house, then a decoration for coins.</summary>
        [Fact]
        public void BuyAndPlaceDecoration()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            Click("m_decorationsTabButton");
            Assert.Contains("DecorationTabLockedText", Screen());
            Assert.DoesNotContain("DecorationsPane", Screen());
            Assert.Null(Host.Find("m_FTUEPurchase_DecorationObject"));

            // back on the map after level 10: its popups, then the FTUE
            Player.highestLevelCompletedIndex = 9;
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            // Closes up to four popups, using OkButton when present and confirmButton otherwise,
            // until none is active.
            for (int i = 0; i < 4 && QuameVio.Popups.NewPopupService.Instance.activePopup is Component front; i++)
                Click(front.name + (Host.Find(front.name + "/OkButton") != null ? "/OkButton" : "/confirmButton"));
            Click("m_FTUEPurchase_DecorationButton");
            Click("m_fakePinkHouseParent/NpcItemView(Clone)/m_buyButton");
            Assert.Contains("m_npcPrice \"Free\"", Screen());
            int coins = Player.GetCoins();
            Click("m_fakePurchaseButtonParent");
            Assert.True(Player.shopFTUEPopupShown);
            // The FTUE house is free, so the coin count is unchanged.
            Assert.Equal(coins, Player.GetCoins());
            Assert.Contains("PlacematNpc-MivilinHousePinkDecor", Screen());
            Assert.Equal("villageLocation", Placed("MivilinHousePinkDecor").location);
            Assert.Null(Host.Find("m_FTUEPurchase_DecorationObject"));

            // the tab unlocked: a decoration for coins
            Click("m_decorationsTabButton");
            Click("m_buyButton");
            Click("DecorationDetail/m_buyButton");
            // The flower bed costs 40 coins.
            Assert.Equal(coins - 40, Player.GetCoins());
            Assert.Contains("PlacematNpc-flowerBed", Screen());
            Assert.Equal("villageLocation", Placed("flowerBed").location);

            // once: kept after a restart
            Host.Reset();
            // After a restart the FTUE and the tab lock must not come back.
            ReachMap();
            Assert.Contains("PlacematNpc-MivilinHousePinkDecor", Screen());
            Assert.Null(Host.Find("m_FTUEPurchase_DecorationObject"));
            Assert.Null(Host.Find("m_decorationTabLockedObject"));
        }

        [Fact]
        public void DecorationTabUnlockedSinceLastOpenShowsNoLockTip()
        {
            // Marking the shop FTUE as shown skips the purchase FTUE, so the tabs answer directly.
            ReachMap(Returning(2, p => p.shopFTUEPopupShown = true));
            Click("confirmButton");
            Click("m_decorationsTabButton");
            Click("DecorationTab-forestLocation");
            GameObject tip = Host.Find("ToolTipService/DecorationTabLockedText(Clone)");
            Assert.NotNull(tip); // locked: its tool tip
            // The first tip is hidden before the forest unlocks at index 3, so the later null
            // check concerns a new tip only.
            tip.SetActive(false);
            Click("m_lannodexTabButton");
            Player.highestLevelCompletedIndex = 3;   // forest unlocks
            Click("m_decorationsTabButton");
            Click("DecorationTab-forestLocation");
            Assert.Null(Host.Find("ToolTipService/DecorationTabLockedText(Clone)"));
            Assert.NotNull(Host.Find("DecorationTab-forestLocation/Active"));
        }

        [Fact]
        public void TooFewCoinsForDecorationOpensCoinStore()
        {
            ReachMap(Returning(2, p =>
            {
                p.shopFTUEPopupShown = true;
                // Coins are counted from the transactions, so clearing them and adding one of 10
                // leaves exactly 10.
                p.coinTransactions.Clear();
                p.AddCoinTransaction("NewGame", 10);
            }));
            Click("confirmButton");
            Click("m_decorationsTabButton");
            Click("m_buyButton");
            Click("DecorationDetail/m_buyButton");
            Assert.Contains("CoinStorePopup", Screen());
            // The failed purchase spends nothing and places nothing.
            Assert.Equal(10, Player.GetCoins());
            Assert.DoesNotContain("PlacematNpc-flowerBed", Screen());
        }

        [Fact]
        public void SwitchLocations()
        {
            ReachMap(Returning(4, p => p.UnlockedCollectionLocations.AddRange(new[] { "villageLocation", "forestLocation" })));
            Click("confirmButton");
            Click("RightArrow");
            Assert.Equal("forestLocation", Player.CurrentCollectionLocationId);
            Assert.DoesNotContain("PlacematNpc-PapaMivilin", Screen());

            // the pane: the locations and the coming-soon item; back to the village
            Click("m_locationsTabButton");
            Transform items = Host.Find("m_listItemParent").transform;
            Assert.Equal(4, items.childCount);
            // Clicks the button of the first list item. The assertions that follow show that it
            // returns to the village.
            Host.Click(items.GetChild(0).Find("m_button").gameObject);
            Run("wait 4");
            Assert.Equal("villageLocation", Player.CurrentCollectionLocationId);
            Assert.Contains("PlacematNpc-PapaMivilin", Screen());

            // play still answers after a location change
            Click("m_playButton");
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
        }

        [Fact]
        public void OneTimeStepsRunOnce()
        {
            // The play-button FTUE is not marked done, and 3 Aimline boosters are held, so the
            // one-time steps run on this visit.
            ReachMap(p =>
            {
                p.highestLevelCompletedIndex = 2;
                p.smurfetteFtueLevelPlayed = true;
                p.boosterInventory.Add(BoosterType.Aimline, 3);
            });
            // Booting credits coins and boosters: 3000 coins and 3 VerticalZap. Aimline drops to
            // 0.
            Assert.Equal(3000, Player.GetCoins());
            Assert.Contains("BoostersUpdatedPopup", Screen());
            Assert.Equal(3, Player.boosterInventory.GetQuantity(BoosterType.VerticalZap));
            Assert.Equal(0, Player.boosterInventory.GetQuantity(BoosterType.Aimline));
            Click("confirmButton");
            Assert.Contains("NewBoosterPopup", Screen());
            Click("confirmButton");
            string screen = Screen();
            Assert.Contains("PressPlayFTUE", screen);
            Assert.Contains("FtueDownArrow", screen);
            Click("PressPlayFTUE(Clone)/confirmButton");
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);

            // Loading the map a second time must show none of those popups and must not credit
            // coins or boosters again.
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            screen = Screen();
            Assert.DoesNotContain("BoostersUpdatedPopup", screen);
            Assert.DoesNotContain("NewBoosterPopup", screen);
            Assert.DoesNotContain("PressPlayFTUE", screen);
            Assert.Equal(3000, Player.GetCoins());
            Assert.Equal(3, Player.boosterInventory.GetQuantity(BoosterType.VerticalZap));
        }

        [Fact]
        public void AllLevelsCompleted()
        {
            // The index for the last playable level, so every level is done. The credit flag and
            // the initial-location FTUE are set to keep their popups away.
            ReachMap(Returning(MaxPlayableLevel.MaxLevelNumber - 1, p =>
            {
                p.discontinuedBoostersCreditGiven = true;
                p.UnlockedCollectionLocations.AddRange(new[] { "villageLocation", "forestLocation", "winterLocation" });
                p.completedFtues.Add(IsLocationFTUEShownAction.INITIAL_LOCATION_FTUE);
            }));
            Assert.Contains("AllLevelsCompletedPopup", Screen());
            // The play button stays non-interactable once every level is done.
            Assert.False(Host.Find("m_playButton").GetComponent<UnityEngine.UI.Button>().interactable);
            Click("closeButton");
            Click("m_missionTabButton");
            Click("m_missionPlayButton");
            Assert.Contains("ComingSoonPopup", Screen());
            Assert.DoesNotContain("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
        }

        [Fact]
        public void SettingsTogglesAndAbout()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            Click("SettingsButton");
            Assert.Contains("SettingsPopup", Screen());
            Click("bgmToggle");
            Click("sfxToggle");
            Assert.Equal(0f, AudioManager.instance.bgmVolume);
            // The sfx setting is read from PlayerPrefs with a default of 1, so 0 means the off
            // state was saved.
            Assert.Equal(0f, PlayerPrefs.GetFloat("sfxVolume", 1f));
            Click("aboutButton");
            Assert.Contains("AboutPopup", Screen());

            // shown off when opened again after a restart
            Host.Reset();
            ReachMap();
            Click("SettingsButton");
            // After the restart both toggles come up off, read from the saved settings.
            Assert.False(Host.Find("bgmToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.False(Host.Find("sfxToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);

            // About → Gym levels: the list of gym level files; one is played as a gym level (index 65)
            Click("aboutButton");
            Click("GymLevelsButton");
            Assert.Contains("\"gym_specials\"", Screen());
            Run("click GymItem(Clone)/Button#2");
            Run("wait 3");
            Assert.Equal("LannodexGameplay", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The gym level is played with the configured index 65, the same value OpenGym sets in
            // the gameplay tests.
            Assert.Equal(65, QuameVio.BubbleShooter.BaseGameInitializer.GetLevelConfiguration<int>("levelIndex"));
        }

        [Fact]
        public void OpeningThePanesLeavesUnboughtItemsOutOfTheSave()
        {
            ReachMap(Returning(2, p => p.shopFTUEPopupShown = true));
            Click("confirmButton");
            Click("m_lannodexTabButton");
            Click("m_decorationsTabButton");
            // Viewing items in the panes must not add them to unlockedNPCs.
            Assert.DoesNotContain("flowerBed", Player.unlockedNPCs);
            Assert.DoesNotContain("mushroomHouse", Player.unlockedNPCs);
        }

        [Fact]
        public void ThirtyCharactersPerLocation()
        {
            ReachMap(Returning(8, p =>
            {
                var npcs = new List<NpcPlacematData>(p.placematPositions.npcs);
                // Adds flowerBed entries until the array holds 29 entries, counting the ones
                // already there. They go on even tiles: i = 20 gives (4, 2).
                for (int i = 0; npcs.Count < 29; i++)
                    npcs.Add(new NpcPlacematData("flowerBed-" + i, "flowerBed", "villageLocation", new int2(2 * (i % 18), 2 * (i / 18))));
                p.placematPositions.npcs = npcs.ToArray();
                p.discontinuedBoostersCreditGiven = true;
                p.UnlockedCollectionLocations.AddRange(new[] { "villageLocation", "forestLocation" });
                AddToInventory(p, "hefty");
                AddToInventory(p, "brainy");
            }));
            // 29 entries are on the grid.
            Assert.Equal(29, UnityEngine.Object.FindObjectOfType<PlacematViewModel>().GetNpcsCountOnGrid());
            Click("m_lannodexTabButton");
            Click("m_placeButton");
            // Placing one stored character brings the grid to 30 entries.
            Assert.Equal(30, UnityEngine.Object.FindObjectOfType<PlacematViewModel>().GetNpcsCountOnGrid());
            // Either character may have been placed first, so the placed one is looked up from the
            // save.
            string placed = Array.Find(Player.placematPositions.npcs, n => n.location == "villageLocation" && (n.npcId == "hefty" || n.npcId == "brainy")).npcId;
            Click("m_lannodexTabButton");
            Click("m_placeButton");
            Assert.Contains("MaxMivilinText", Screen());
            Assert.Equal(30, UnityEngine.Object.FindObjectOfType<PlacematViewModel>().GetNpcsCountOnGrid());
            // The second placement is refused at 30, and the other character stays in INVENTORY.
            Assert.Equal("INVENTORY", Placed(placed == "hefty" ? "brainy" : "hefty").location);
        }

        [Fact]
        public void LocationsUnlockByLevel()
        {
            ReachMap(Returning(0));
            var db = QuameVio.Lannodex.Collection.CollectionLocationDatabase.Instance;
            var unlocked = new List<int>();
            for (int index = 0; index < 40; index++)
            {
                Player.highestLevelCompletedIndex = index;
                unlocked.Add(db.GetAllUnlockedLocationIds(Player).Count);
            }
            // IndexOf gives the first index at each count: two locations from index 3 and three
            // from index 34.
            Assert.Equal(3, unlocked.IndexOf(2));
            Assert.Equal(34, unlocked.IndexOf(3));
            Player.highestLevelCompletedIndex = 3;
            Assert.Equal("forestLocation", db.GetNextLocation("villageLocation", Player));
            // With two locations unlocked at index 3, the next location after the forest wraps
            // back to the village.
            Assert.Equal("villageLocation", db.GetNextLocation("forestLocation", Player));
        }

        [Fact]
        public void RewardBoxCharacterThroughNpcUnlockDialogueFsm()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            // as RewardsSequenceHud.HandleCloseRewardsWithNPC hands a character from a reward box to the map
            PlayMakerFSM fsm = PlayMakerFSM.FsmList.Find(f => f.FsmName == "Npc Unlock Dialogue FSM");
            fsm.FsmVariables.FindFsmString("unlockNPC").Value = "LilyMivilin";
            fsm.FsmVariables.FindFsmString("unlockNPCDialog").Value = "FoundLilyMivilin";
            fsm.SendEvent("UnlockArbitraryNPC");
            Run("wait 2");
            Assert.Contains("CinematicPopup", Screen());
            Run("tap 540 960");
            Run("wait 2");
            Click("m_unlockButton");
            Run("wait 3");
            Assert.Contains("PlacematNpc-LilyMivilin", Screen());
            Assert.Contains("LilyMivilin", Player.unlockedNPCs);
            // a second character from a reward box gets its own dialogue
            fsm.FsmVariables.FindFsmString("unlockNPC").Value = "brainy";
            fsm.FsmVariables.FindFsmString("unlockNPCDialog").Value = "FoundBrainy";
            fsm.SendEvent("UnlockArbitraryNPC");
            Run("wait 2");
            // The second character's dialogue is confirmed through its first cinematic line in the
            // log.
            Assert.Contains(m_log, l => l.Contains("Displaying cinematic dialogue line FoundBrainy_0"));
        }

        [Fact]
        public void GoldenGiftBoxWithNoRewardInItsPoolEndsTheUnlock()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            PlayMakerFSM fsm = PlayMakerFSM.FsmList.Find(f => f.FsmName == "Npc Unlock Dialogue FSM");
            fsm.FsmVariables.FindFsmString("unlockNPC").Value = "goldenGiftBox";
            fsm.SendEvent("UnlockArbitraryNPC");
            Run("wait 2");
            // The FSM must not be left in its "Unlock" state.
            Assert.NotEqual("Unlock", fsm.ActiveStateName);
        }

        [Fact]
        public void CharactersWalk()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            Transform papa = Host.Find("PlacematNpc-PapaMivilin").transform;
            var seen = new HashSet<Vector3>();
            // Twenty samples, one second apart. More than two distinct local positions show that
            // the character walked.
            for (int i = 0; i < 20; i++)
            {
                seen.Add(papa.localPosition);
                Run("wait 1");
            }
            Assert.True(seen.Count > 2);
        }

        [Fact]
        public void MoveCharacter()
        {
            ReachMap(Returning(2));
            Click("confirmButton");
            // no walking meanwhile: only some inputs allowed
            QuameVio.BubbleShooter.InputLocker.allowedInputs = QuameVio.BubbleShooter.InputLocker.Inputs.PLAY_LEVEL;
            Run("wait 3");
            int2 before = Placed("PapaMivilin").tilePosition;
            Run("wait 3");
            Assert.Equal(before, Placed("PapaMivilin").tilePosition);
            Run("dragobject PlacematNpc-PapaMivilin 540 960 200 700");
            Run("wait 3");
            Assert.NotEqual(before, Placed("PapaMivilin").tilePosition);
            // Resets the static InputLocker so later tests start with normal input.
            QuameVio.BubbleShooter.InputLocker.Reset();
        }
    }
}
