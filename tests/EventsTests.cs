// The timed events on the collection map (Papa quest, seasonal event, minimap event, Hefty's challenge, unlimited
// hearts) and their rewards: one test a job through the start's commands with the replacement server and its CDN,
// then the rules they rest on.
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
    /// Each test boots the game through World and drives it with the start's text commands. The
    /// Host's log lines are collected in m_log so tests can assert on loader messages. Dispose puts
    /// back the environment variables and static cohort entries that a test changed.
    /// </summary>
    public class EventsTests : World, IDisposable
    {
        /// <summary>
        /// Every line the Host logs, plus the STEP lines that Until adds. Tests search it for the
        /// loading screen's message about the gameplay scene.
        /// </summary>
        readonly List<string> m_log = new List<string>();
        /// <summary>
        /// Environment variables a test overrode, keyed by name, each holding the value it had
        /// before (null if it was unset). Dispose writes them back.
        /// </summary>
        readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();

        /// <summary>
        /// Subscribing before any boot means the game's start-up lines are captured as well.
        /// </summary>
        public EventsTests()
        {
            Host.Log += m_log.Add;
        }

        /// <summary>
        /// The class lists IDisposable itself, so this public method, not World's, is the one the
        /// interface maps to when xUnit disposes the test. It restores the test's own state first
        /// and calls base.Dispose last.
        /// </summary>
        public new void Dispose()
        {
            // Writing back a null value removes the variable, so one that was unset before the
            // test is unset again.
            foreach (KeyValuePair<string, string> kv in m_saved)
                Environment.SetEnvironmentVariable(kv.Key, kv.Value);
            // the cohorts a test's own remote constants set stay in GameConstants' static table: a new process has its defaults
            var constants = (Dictionary<string, string>)typeof(GameConstants).GetField("strings", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // Undoes the "A" seasonal cohort that
            // CohortsPickTheSeasonalEventAndWhetherAMinimapLossSendsBack loads.
            constants[GameConstants.Keys.SeasonalDataGroup] = "CONTROL";
            // Undoes the "B" minimap cohort from the same test.
            constants[GameConstants.Keys.MinimapEventIsRogueLikeGroup] = "CONTROL";
            // Runs after the restores, so World's teardown happens last.
            base.Dispose();
        }

        /// <summary>
        /// Every event test starts with this helper, which brings a new player to the collection
        /// map with a chosen save. Call order matters: server, boot, save edits, then the map
        /// scene.
        /// </summary>
        void ReachMap(int levelIndex, Action<LannodexPlayerData> more = null)
        {
            // A test that has already started a server with its own CDN folder (as the
            // unlimited-hearts test does) keeps that server. Otherwise the default one is started
            // here.
            if (Server == null)
                StartServer();
            BootGame();
            // Runs the initializer helper from CollectionTests, then gives the game two seconds to
            // load its save before the fields below are written.
            CollectionTests.MakeSonyInitializer();
            Host.Run(2f);
            LannodexPlayerData p = Player;
            // This is a zero-based index: 5 means the sixth level has been won. The Heftys tests
            // pass MaxLevelNumber - 1 to stand at the last level.
            p.highestLevelCompletedIndex = levelIndex;
            // These two flags mark first-time steps as done, so the map's opening popups come from
            // the events under test.
            p.smurfetteFtueLevelPlayed = true;
            p.completedFtues.Add("lannodex_initial_ftue_play_button");
            // Runs after the defaults above, so a test's callback can override any of them.
            more?.Invoke(p);
            Run("scene " + CollectionScene.Name);
            // Six seconds gives the map scene time to load and open its start-up popups before the
            // test looks at them.
            Run("wait 6");
        }

        /// <summary>Every live event but `keep` already seen or played, so one job's popups come alone.</summary>
        static Action<LannodexPlayerData> Quiet(string keep, Action<LannodexPlayerData> more = null)
        {
            // The returned callback runs `more` first and then marks the other events as seen.
            // Keep values are "hearts", "seasonal" or "minimap". With "papa" or "none", all three
            // are quieted; the Papa quest itself is never quieted here.
            return p =>
            {
                more?.Invoke(p);
                // Recording hearts_live as the current event, stamped now, makes its popup count
                // as already shown.
                if (keep != "hearts")
                { p.currentUnlimitedHeartsEvent = "hearts_live"; p.unlimitedHeartsEventTimeStamp = DateTimeOffset.UtcNow; }
                // Both ids are added because the default cohort starts winter_live and cohort A
                // starts spring_live_a (see the cohort test). Quieting one id alone would let the
                // other cohort's event through.
                if (keep != "seasonal")
                    p.seasonalEventsPlayed.AddRange(new[] { "winter_live", "spring_live_a" });
                // Marks the minimap event as already played so its popup is skipped.
                if (keep != "minimap")
                    p.minimapEventsPlayed.Add("minimap_live");
            };
        }

        /// <summary>The popup in front, by its prefab name, or null.</summary>
        static string Popup()
        {
            // The `as` cast yields null when nothing is shown or the popup isn't a Component.
            // Because the static type is Component, the == null test uses Unity's overload, which
            // also treats a destroyed popup as null.
            var popup = QuameVio.Popups.NewPopupService.Instance.activePopup as Component;
            // Strips "(Clone)" so results compare with prefab names. No popup gives null, so
            // Until("none") never matches; it simply dismisses up to eight popups and returns
            // false.
            return popup == null ? null : popup.gameObject.name.Replace("(Clone)", "");
        }

        /// <summary>Clicks the popup in front's `button` (its first OK/confirm/close button if none named) and waits.</summary>
        void Dismiss(string button = null)
        {
            // Only the popup in front is handled; if none is shown, the method just waits.
            var popup = QuameVio.Popups.NewPopupService.Instance.activePopup as Component;
            if (popup != null)
            {
                // With no button named, the names are tried in this order and the first active one
                // wins. Transform.Find with a plain name looks only at direct children of the
                // popup's root.
                foreach (string name in button != null ? new[] { button } : new[] { "confirmButton", "m_OKButton", "m_okButton", "closeButton", "m_closeButton" })
                {
                    Transform child = popup.transform.Find(name);
                    // Inactive candidates are skipped, so a popup whose OK button is hidden falls
                    // through to its close button.
                    if (child != null && child.gameObject.activeInHierarchy)
                    {
                        // The click command takes a path from the scene root, for example
                        // "MissionCompleteHud/m_button". This loop prefixes each parent's name up
                        // to the root.
                        string path = child.name;
                        for (Transform t = child.parent; t != null; t = t.parent)
                            path = t.name + "/" + path;
                        Run("click " + path);
                        // At most one button is clicked per call.
                        break;
                    }
                }
            }
            // Three seconds lets the close animation and any next popup settle. The wait also
            // happens when nothing was clicked.
            Run("wait 3");
        }

        /// <summary>
        /// Reads the save service on every access, so after Host.Reset and BootGame it shows the
        /// reloaded data rather than an old object.
        /// </summary>
        static LannodexPlayerData Player { get { return LannodexSaveService.Instance.playerData; } }

        /// <summary>Dismisses the popups in front until `popup` is (false if it never comes).</summary>
        bool Until(string popup, int tries = 8)
        {
            // Each try looks before dismissing, so with tries = 8 the popup must be in front at
            // one of eight checks. The popup that comes after the eighth dismissal is never
            // examined.
            for (int i = 0; i < tries; i++)
            {
                // Logs the first PlayMaker FSM's state (empty if there is none) and the popup in
                // front, so a failing test's log shows the sequence it passed through.
                m_log.Add("STEP " + (PlayMakerFSM.FsmList.Count > 0 ? PlayMakerFSM.FsmList[0].ActiveStateName : "") + " / " + Popup());
                if (Popup() == popup)
                    return true;
                Dismiss();
            }
            return false;
        }

        /// <summary>
        /// Coins come from the live save, so comparisons before and after a step measure what that
        /// step paid or charged.
        /// </summary>
        static int Coins { get { return Player.GetCoins(); } }

        [Fact]
        public void PapaQuestCountsWinsAndPaysItsReward()
        {
            // Quiet("papa") silences the other events, so the quest's tutorial popup and then the
            // quest itself come first.
            ReachMap(5, Quiet("papa"));
            Assert.True(Until("FtuePapaQuests"));
            Assert.True(Until("PapaQuestPopup"));
            Assert.Equal("first_papas_quest", Player.activePapaQuestId);
            Dismiss("m_OKButton");
            // The regex accepts a timer starting at 23 or 24 hours, covering the seconds that pass
            // between the quest starting and this read.
            Assert.Matches("m_timerText \"2[34]:", Screen());
            // three won levels, as the gameplay's win (LannodexBubbleShooter.WinEventLannodex) counts them
            for (int i = 0; i < 3; i++)
            {
                // Each pass reads the quest state, adds one win and saves it with the flag set.
                // After three passes the saved progress is 3.
                ActivePapaQuest quest = PapaQuestService.instance.GetCurrentQuestState();
                quest.WinLevel(string.Empty);
                PapaQuestService.instance.SetCurrentQuestState(quest, true);
            }
            int coins = Coins;
            // Reloading the map makes its HUD read the saved progress, which now completes the
            // quest.
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            // Clears the map's start-up popups so the HUD click below is what opens the next one.
            Until("none");
            Run("click PapaQuestHud");
            Run("wait 2");
            Assert.True(Until("RewardsSequencePopup"));
            // Reward screens are clicked through while they are in front, at most three times, so
            // the loop can't run on forever.
            for (int i = 0; i < 3 && Popup() == "RewardsSequencePopup"; i++)
                Dismiss("m_clickthroughButton");
            Assert.True(Coins > coins);
            // Once the reward is paid, the progress no longer holds the finished quest's count of
            // 3.
            Assert.NotEqual(3, Player.activePapaQuestProgress);
            // after the congrats the HUD opens the new quest, with no second reward
            int paid = Coins;
            Assert.Equal("PapaQuestCongratsPopup", Popup());
            Dismiss();
            Run("click PapaQuestHud");
            Run("wait 2");
            Assert.Equal("PapaQuestPopup", Popup());
            // Reopening the HUD after the congrats shows the next quest with the coin total
            // unchanged, which proves no second payout.
            Assert.Equal(paid, Coins);
            // the reward is kept after a restart
            int rewarded = Coins;
            // Host.Reset followed by BootGame loads the game from its save, so the equality proves
            // the reward was written to disk.
            Host.Reset();
            BootGame();
            Host.Run(2f);
            Assert.Equal(rewarded, Coins);
        }

        [Fact]
        public void PapaQuestFailedIsExtendedForCoinsThenPaidToWin()
        {
            ReachMap(5, Quiet("papa", p =>
            {
                p.discontinuedBoostersCreditGiven = true;
                p.papaQuestFtueSeen = true;
                p.activePapaQuestId = "first_papas_quest";
                p.activePapaQuestCohortName = "CONTROL";
                // An expiry one hour in the past, with progress 1 and the quest already seen, puts
                // the quest in its failed state when the map starts.
                p.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddHours(-1);
                p.activePapaQuestProgress = 1;
                p.activePapaQuestPlayerHasSeen = true;
            }));
            // the map's own start-up popups close the failed popup the quest starter opened: the HUD opens it again
            Until("none");
            Run("click PapaQuestHud");
            Run("wait 2");
            Assert.Equal("PapaQuestPopupFailed", Popup());
            // The button offers a 12-hour extension.
            Assert.Contains("m_buttonText \"+12 hours\"", Screen());
            int coins = Coins;
            Dismiss("m_extendTimerButton");
            // Here the first extension costs 100. The rule test below gets 200 from a base cost of
            // 100 after one extension.
            Assert.Equal(coins - 100, Coins);
            // The new expiry lies between 11 and 12 hours from now, which allows for the seconds
            // the test has taken.
            Assert.InRange((Player.activePapaQuestExpiration - DateTimeOffset.UtcNow).TotalHours, 11, 12);
            Until("none");
            Run("click PapaQuestHud");
            Run("wait 2");
            Assert.Equal("PapaQuestPopup", Popup());
            // Pay-to-win takes two popups: the quest popup's button, then a confirmation popup
            // with a button of the same name.
            Dismiss("m_PayToWinButton");
            Assert.True(Until("PapaQuestPaytoAdvancePopup"));
            Dismiss("m_PayToWinButton");
            // The two charges stack: 100 for the extension plus 250 to win, so the total is coins
            // - 350.
            Assert.Equal(coins - 100 - 250, Coins);
            Assert.True(Player.activePapaQuestPaidToWin);
            Assert.True(Until("RewardsSequencePopup"));
        }

        [Fact]
        public void SeasonalEventStartsCountsWinsAndPaysItsReward()
        {
            ReachMap(5, Quiet("seasonal"));
            Assert.True(Until("SeasonalEventFTUEPopup"));
            // With the default cohort, winter_live is the event that starts.
            Assert.Equal("winter_live", Player.activeSeasonalEventId);
            Dismiss("m_OKButton");
            Assert.True(Until("SeasonalEventPopup"));
            Dismiss();
            for (int i = 0; i < 3; i++)
            {
                // Same pattern as the Papa quest: read, add a win, save. Three wins finish the
                // event.
                ActiveSeasonalEvent season = SeasonalEventManager.GetCurrentSeasonalEventState();
                season.WinLevel(string.Empty);
                SeasonalEventManager.SetNewSeasonalEventData(season, true);
            }
            int coins = Coins;
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Until("none");
            Run("click SeasonalEventHud");
            Run("wait 2");
            Assert.True(Until("RewardsSequencePopup"));
            for (int i = 0; i < 3 && Popup() == "RewardsSequencePopup"; i++)
                Dismiss("m_clickthroughButton");
            // The event pays exactly 500 coins.
            Assert.Equal(coins + 500, Coins);
            Assert.True(Until("SeasonalEventCompletedPopup"));
        }

        [Fact]
        public void SeasonalEventPaidToWinPaysItsReward()
        {
            ReachMap(5, Quiet("seasonal"));
            Assert.True(Until("SeasonalEventFTUEPopup"));
            Dismiss("m_OKButton");
            Assert.True(Until("SeasonalEventPopup"));
            int coins = Coins;
            Dismiss("m_PayToWinButton");
            Assert.True(Until("SeasonalEventPayToWinPopup"));
            Dismiss("m_PayToWinButton");
            // Paying to win costs 2500 coins and sets the paid flag in the save.
            Assert.Equal(coins - 2500, Coins);
            Assert.True(Player.activeSeasonalEventPaidToWin);
            Until("none");
            Run("click SeasonalEventHud");
            Assert.True(Until("RewardsSequencePopup"));
            for (int i = 0; i < 3 && Popup() == "RewardsSequencePopup"; i++)
                Dismiss("m_clickthroughButton");
            // Net effect is -2000: the 2500 paid minus the 500 reward.
            Assert.Equal(coins - 2500 + 500, Coins);
        }

        [Fact]
        public void SeasonalEventThatEndedUnfinishedFails()
        {
            ReachMap(5, Quiet("seasonal", p =>
            {
                // The callback runs before Quiet's seasonal branch, which is skipped here. This
                // list makes winter_live count as played, so no new event replaces the ended
                // winter_past.
                p.seasonalEventsPlayed.AddRange(new[] { "winter_past", "winter_live" });
                p.activeSeasonalEventId = "winter_past";
                p.activeSeasonalEventCohortName = "CONTROL";
                p.activeSeasonalEventProgress = 1;
                p.activeSeasonalEventPlayerHasSeen = true;
            }));
            Until("none");
            Run("click SeasonalEventHud");
            Run("wait 2");
            Assert.Equal("SeasonalEventFailedPopup", Popup());
            // Showing the failed popup also clears the active event id.
            Assert.Equal(string.Empty, Player.activeSeasonalEventId);
            Dismiss();
            // No popup follows the failed one here.
            Assert.Null(Popup());
        }

        [Fact]
        public void UnseenSeasonalEventThatEndedUnfinishedOnlyFails()
        {
            ReachMap(5, Quiet("seasonal", p =>
            {
                p.seasonalEventsPlayed.AddRange(new[] { "winter_past", "winter_live" });
                p.activeSeasonalEventId = "winter_past";
                p.activeSeasonalEventCohortName = "CONTROL";
                p.activeSeasonalEventProgress = 1;
                // Unlike the previous test, the seen flag stays false. The failed popup then opens
                // on its own when the map starts, with no HUD click, and the Papa quest follows
                // it.
                p.discontinuedBoostersCreditGiven = true;
            }));
            Assert.Equal("SeasonalEventFailedPopup", Popup());
            Dismiss();
            Assert.True(Until("PapaQuestPopup"));
        }

        [Fact]
        public void UnlimitedHeartsEventShowsItsPopupOncePerEventAndTheInfiniteHud()
        {
            // the build's CDN has no live unlimited-hearts event (it would make every life free): this test serves one
            string cdn = Path.Combine(DataFolder, "cdn");
            Directory.CreateDirectory(cdn);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "cdn")))
                File.Copy(file, Path.Combine(cdn, Path.GetFileName(file)));
            // The file is written through the game's Encryption.Encrypt, the same form the game
            // reads from the CDN. The plain JSON gives the CONTROL cohort one event, hearts_live.
            File.WriteAllText(Path.Combine(cdn, "UnlimitedHeartsEventDatabase.json"), QuameVio.Encryption.Encrypt(
                "[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"hearts_live\",\"startDate\":\"2026-01-01\",\"hourDuration\":87672,\"messageLocalizationId\":\"UnlimitedHearts_Message\"}]}]"));
            // Started before ReachMap, so ReachMap finds a server and keeps this one with its CDN.
            StartServer(cdn);
            ReachMap(5, Quiet("hearts"));
            Assert.True(Until("UnlimitedHeartsEventPopup"));
            Assert.Equal("hearts_live", Player.currentUnlimitedHeartsEvent);
            Dismiss();
            string screen = Screen();
            Assert.Contains("m_unlimitedIcon", screen);
            // While the event lasts, the heart counter shows the unlimited icon and an empty
            // count.
            Assert.Contains("m_countText \"\"", screen);
            Run("click HeartCounter/m_plusButton");
            // The counter's plus button reopens the event popup.
            Assert.Equal("UnlimitedHeartsEventPopup", Popup());
            Dismiss();
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            // After a map reload the popup does not come back within Until's eight tries, so it is
            // shown once per event.
            Assert.False(Until("UnlimitedHeartsEventPopup"));
        }

        [Fact]
        public void UnlimitedHeartsBoosterPopupWhileTheBoosterLasts()
        {
            ReachMap(5, Quiet("none"));
            Until("none");
            // The booster is granted straight through the HeartService found in the scene, for two
            // hours.
            UnityEngine.Object.FindObjectOfType<QuameVio.ExampleProject.HeartService>().GrantUnlimitedHeartsBooster(TimeSpan.FromHours(2));
            Run("wait 1");
            Run("click HeartCounter/m_plusButton");
            Assert.Equal("UnlimitedHeartsBoosterPopup", Popup());
            // The timer reads 1:59 because some time has passed since the two-hour grant.
            Assert.Contains("m_timerText \"1:59:", Screen());
            Assert.Contains("m_unlimitedIcon", Screen());
        }

        /// <summary>Back from a minimap level as the gameplay does (LannodexActualGame records the outcome, then the
        /// loading screen returns to the minimap scene).</summary>
        void BackFromMinimapLevel(bool won)
        {
            // A win records the next track position, which is current progress plus one. A loss is
            // recorded as a loss, and the cohort decides what it does to progress.
            if (won)
                LannodexMinimapEventService.Instance.RecordLevelWin(LannodexMinimapEventService.Instance.GetCurrentEventProgress() + 1);
            else
                LannodexMinimapEventService.Instance.RecordLevelLoss();
            // Returns through the loading screen to the minimap scene, as the gameplay does after
            // a level.
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel(MiniMapScene.Name);
            Run("wait 6");
        }

        [Fact]
        public void MinimapEventTrackWonAndLostThenItsPrize()
        {
            ReachMap(5, Quiet("minimap"));
            Until("none");
            // the event's levels download once the player has the level it needs: the HUD shows on the next visit
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Until("none");
            Assert.Contains("m_timerText \"", Screen());
            Run("click MinimapEventHud");
            Run("wait 2");
            Assert.Equal("LannodexMinimapEventFTUEPopup", Popup());
            // Play in the event's tutorial popup loads the minimap scene and makes minimap_live
            // the active event.
            Dismiss("m_playButton");
            Run("wait 4");
            Assert.Equal(MiniMapScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("minimap_live", Player.activeMinimapEventId);
            Run("click Level3");
            // Level3 is locked at progress 0, so clicking it shows a tool tip instead of loading.
            Assert.NotNull(Host.Find("ToolTipService/Text(Clone)")); // a locked level shows its tool tip
            Run("click Level1");
            Run("wait 4");
            // Checks the loader's log line (captured by m_log) to show that Level1 started the
            // gameplay scene.
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
            // The level configuration marks the loaded level as a minimap level.
            Assert.True(QuameVio.BubbleShooter.BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel"));
            // quitting after a shot warns that the track's progress would be lost, with the levels still to go
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 3");
            // Fires one shot: press on the shooter, drag and release lower down. Quitting after a
            // shot then brings the warning about losing progress.
            Run("press 540 288"); Run("drag 140 1500"); Run("release 140 1500"); Run("wait 6");
            Run("key Escape");
            Run("wait 2");
            Run("click PausePopup(Clone)/quitButton");
            Run("wait 2");
            // The warning text includes the count of levels still left to the prize.
            Assert.Contains("m_messageTextLocalizer \"Quit now and you lose your progress: only 4 levels to go to the prize!\"", Screen());
            BackFromMinimapLevel(true);
            Assert.Equal(1, Player.activeMinimapEventProgress);
            BackFromMinimapLevel(false);
            // In the default cohort, a loss sends progress back to 0. The cohort test shows cohort
            // B keeps it.
            Assert.Equal(0, Player.activeMinimapEventProgress);
            int coins = Coins;
            // MiniMapScene.Levels wins in a row from 0 complete the track and bring up the prize
            // popup.
            for (int i = 0; i < MiniMapScene.Levels; i++)
                BackFromMinimapLevel(true);
            Assert.True(Until("LannodexMinimapEventCollectPrizePopup"));
            Dismiss();
            Run("wait 6");
            // Collecting the prize returns the player to the collection map, where the reward
            // sequence plays.
            Assert.Equal(CollectionScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(Until("RewardsSequencePopup"));
            for (int i = 0; i < 3 && Popup() == "RewardsSequencePopup"; i++)
                Dismiss("m_clickthroughButton");
            // The minimap prize pays 400 coins.
            Assert.Equal(coins + 400, Coins);
            Assert.True(Until("LannodexMinimapEventCompletedPopup"));
        }

        [Fact]
        public void MinimapLevelsWonFromTheMapMoveAlongTheTrackToThePrize()
        {
            ReachMap(5, Quiet("minimap"));
            Until("none");
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Until("none");
            Run("click MinimapEventHud");
            Run("wait 2");
            Dismiss("m_playButton");
            Run("wait 4");
            for (int level = 1; level <= MiniMapScene.Levels; level++)
            {
                Run("click Level" + level);
                Run("wait 4");
                Run("click LevelInfoPopup(Clone)/confirmButton");
                Run("wait 3");
                // the CDN's minimap levels: two bubbles of one colour in the top right corner, a shot of that colour up and right
                Run("press 540 288"); Run("drag 940 1500"); Run("release 940 1500"); Run("wait 6");
                Assert.Equal("LannodexMinimapEventWinPopup", Popup());
                Dismiss();
                Run("wait 6");
                Assert.Equal(MiniMapScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // Each real win from the map moves progress forward by one, so after level n it
                // equals n.
                Assert.Equal(level, Player.activeMinimapEventProgress);
            }
            Assert.True(Until("LannodexMinimapEventCollectPrizePopup"));
        }

        [Fact]
        public void HeftysChallengeAfterTheLastLevelScoresRanksAndPlaysInfinityLevels()
        {
            // With the last level won, the Heftys challenge popup comes first.
            ReachMap(MaxPlayableLevel.MaxLevelNumber - 1, Quiet("none"));
            Assert.True(Until("HeftysChallengeLeaderboardPopup"));
            Assert.Equal("heftys_live", Player.activeChallengeId);
            Dismiss();
            // bubbles popped in a challenge level, as LannodexBubbleShooter counts them, then the level's end saves the score
            ActiveChallengeData challenge = ChallengeManager.GetCurrentChallengeState();
            // Each of the 42 pops adds one to the challenge score. SaveChallengeProgress stores
            // it, and the leaderboard then shows 42.
            for (int i = 0; i < 42; i++)
                challenge.BubblePopped(new GameObject("Bubble").AddComponent<QuameVio.BubbleShooter.ColoredBubble>());
            ChallengeManager.SaveChallengeProgress(challenge);
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            Until("none");
            Run("click ChallengeModeHud");
            Run("wait 3");
            Assert.Equal("HeftysChallengeLeaderboardPopup", Popup());
            // With no other scores on the server, the player ranks first.
            Assert.Equal(1, ActiveChallengeData.playerRank);
            Assert.Contains("m_scoreText \"42\"", Screen());
            Dismiss("m_playButton");
            Assert.Contains("[LoadingScreenLoader] Loading levelName LannodexGameplay", m_log);
            // Play from the leaderboard loads the gameplay scene with an infinity level.
            Assert.True(QuameVio.BubbleShooter.BaseGameInitializer.GetLevelConfiguration<bool>("isInfinity"));
        }

        [Fact]
        public void HeftysLeaderboardListsEachRankedPlayerAndMarksThePlayersOwnRow()
        {
            // The three scores are written before the map loads, so the server serves them when
            // the leaderboard asks. The player's own row has an empty name.
            ReachMap(MaxPlayableLevel.MaxLevelNumber - 1, Quiet("none", p => ChallengeScores("heftys_live", ("ann", "Ann", 30), (p.playerId, "", 20), ("bob", "Bob", 10))));
            Assert.True(Until("HeftysChallengeLeaderboardPopup"));
            // Whitespace is collapsed so the rows can be matched as one string.
            string rows = System.Text.RegularExpressions.Regex.Replace(Screen(), "\\s+", " ");
            // Rows come in score order (30, 20, 10). Only the player's row carries
            // m_activePlayerObject, and a fourth item follows with an empty rank.
            Assert.Contains("HeftysLeaderboardItem(Clone) m_rankText \"1\" m_nameText \"Ann\" m_scoreText \"30\" m_crownsText \"0\" "
                + "HeftysLeaderboardItem(Clone) m_rankText \"2\" m_nameText \"\" m_scoreText \"20\" m_crownsText \"0\" m_activePlayerObject "
                + "HeftysLeaderboardItem(Clone) m_rankText \"3\" m_nameText \"Bob\" m_scoreText \"10\" m_crownsText \"0\" HeftysLeaderboardItem(Clone) m_rankText \"\"", rows);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(rows, "m_activePlayerObject"));
        }

        /// <summary>Scores (player id, name, score) of a challenge, kept by the replacement server.</summary>
        void ChallengeScores(string challengeId, params (string id, string name, int score)[] scores)
        {
            // The file is a JSON object keyed by player id. Repeating an id keeps its last score,
            // and a second call for the same challenge replaces the file.
            var file = new Newtonsoft.Json.Linq.JObject();
            foreach ((string id, string name, int score) in scores)
                file[id] = new Newtonsoft.Json.Linq.JObject { ["playerId"] = id, ["playerName"] = name, ["facebookid"] = "", ["playerScore"] = score };
            // This is the server's data folder; the file is named after the challenge id.
            File.WriteAllText(Path.Combine(DataFolder, "server", "challenge-" + challengeId + ".json"), file.ToString());
        }

        /// <summary>The server with a CDN whose only challenge, heftys_past, has ended.</summary>
        void StartServerAfterTheChallenge()
        {
            // Copies the build's CDN so only this test's copy of the challenge list is changed.
            string cdn = Path.Combine(DataFolder, "cdn");
            Directory.CreateDirectory(cdn);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "cdn")))
                File.Copy(file, Path.Combine(cdn, Path.GetFileName(file)));
            string list = File.ReadAllText(Path.Combine(cdn, "ChallengeList.json"));
            // Keeps the list text before heftys_live's entry and closes the array and object. If
            // that exact text is missing, IndexOf returns -1 and Substring throws.
            File.WriteAllText(Path.Combine(cdn, "ChallengeList.json"), list.Substring(0, list.IndexOf(",\n{\"ID\":\"heftys_live\"")) + "\n]}\n");
            // Started before ReachMap, so ReachMap keeps this server.
            StartServer(cdn);
        }

        [Fact]
        public void HeftysChallengeRewardIsCollectedAfterItEnds()
        {
            // the player's score in the ended challenge not yet rewarded
            StartServerAfterTheChallenge();
            // The save holds a score of 10 in heftys_past, which has ended and has not been
            // rewarded yet.
            ReachMap(MaxPlayableLevel.MaxLevelNumber - 1, Quiet("none", p => { p.activeChallengeId = "heftys_past"; p.challengeProgress = 10; }));
            Until("none");
            int coins = Coins;
            Run("click ChallengeModeHud");
            Assert.True(Until("RewardsSequencePopup"));
            for (int i = 0; i < 3 && Popup() == "RewardsSequencePopup"; i++)
                Dismiss("m_clickthroughButton");
            // The ended challenge pays 300 coins, and the save marks the reward collected.
            Assert.Equal(coins + 300, Coins);
            Assert.True(Player.challengeRewardCollected);
            // After the reward, the map's first FSM is back in its Idle state.
            Assert.Equal("Idle", PlayMakerFSM.FsmList[0].ActiveStateName);
        }

        [Fact]
        public void HeftysChallengeCrownsOfAnEarlierChallengeReachTheSaveWithTheMapsRank()
        {
            // first of an earlier challenge's two players; the map asks the rank in the ended one the player last played
            StartServerAfterTheChallenge();
            ReachMap(MaxPlayableLevel.MaxLevelNumber - 1, Quiet("none", p =>
            {
                p.activeChallengeId = "heftys_past";
                // The player leads heftys_2019 (40 to 30) but is second in heftys_past (20 to 30).
                ChallengeScores("heftys_2019", ("ann", "Ann", 30), (p.playerId, "", 40));
                ChallengeScores("heftys_past", ("ann", "Ann", 30), (p.playerId, "", 20));
            }));
            Until("none");
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
            // Reloading the map fetches the rank and stores one crown in the save.
            Assert.Equal(1, Player.challengeCrownsAcquired);
        }

        [Fact]
        public void TheMapFetchesTheCrownsDuringARunningChallenge()
        {
            ReachMap(MaxPlayableLevel.MaxLevelNumber - 1, Quiet("none", p =>
            {
                // heftys_past has ended with the player second. heftys_live is running with the
                // player alone on it.
                ChallengeScores("heftys_past", ("ann", "Ann", 30), (p.playerId, "", 20));
                ChallengeScores("heftys_live", (p.playerId, "", 20));
            }));
            Assert.True(Until("HeftysChallengeLeaderboardPopup"));
            // The crown count is already in the save when the leaderboard popup opens.
            Assert.Equal(1, Player.challengeCrownsAcquired);
        }

        // ---- rules ----

        [Fact]
        public void CohortsPickTheSeasonalEventAndWhetherAMinimapLossSendsBack()
        {
            // A remote-constants file with cohort A for the seasonal group and cohort B for the
            // minimap group.
            string file = Path.Combine(DataFolder, "swrve.json");
            File.WriteAllText(file, "{\"SEASONAL_DATA_GROUP\":{\"SEASONAL_DATA_GROUP\":\"A\"},\"MINIMAP_EVENT_ISROGUELIKE_GROUP\":{\"MINIMAP_EVENT_ISROGUELIKE_GROUP\":\"B\"}}");
            // The old value is kept so Dispose can put it back. Dispose also resets the static
            // cohorts these values set.
            m_saved["LANNODEX_SWRVE_RESOURCES"] = Environment.GetEnvironmentVariable("LANNODEX_SWRVE_RESOURCES");
            Environment.SetEnvironmentVariable("LANNODEX_SWRVE_RESOURCES", file);
            // Setting the minimap event as active lets the wins and losses below apply to it
            // without the event's popups.
            ReachMap(5, Quiet("seasonal", p => p.activeMinimapEventId = "minimap_live"));
            Assert.True(Until("SeasonalEventFTUEPopup"));
            // Cohort A starts spring_live_a instead of winter_live.
            Assert.Equal("spring_live_a", Player.activeSeasonalEventId);
            Assert.Equal("A", Player.activeSeasonalEventCohortName);
            // cohort B is not rogue-like: a lost level keeps the track's progress
            BackFromMinimapLevel(true);
            BackFromMinimapLevel(false);
            // Progress stays at 1 after the loss, unlike the default cohort, where a loss resets
            // it to 0.
            Assert.Equal(1, Player.activeMinimapEventProgress);
        }

        [Fact]
        public void QuestProgressCountsOnlyItsMissionTypeAndColours()
        {
            // Expires one hour ago; the expiry is only checked at the end of this test.
            var quest = new ActivePapaQuest("q", "CONTROL", DateTimeOffset.UtcNow.AddHours(-1));
            var red = new GameObject("Red").AddComponent<QuameVio.BubbleShooter.ColoredBubbleBase>();
            red.bubbleColorMask = QuameVio.BubbleShooter.BubbleColorMask.Red;
            var blue = new GameObject("Blue").AddComponent<QuameVio.BubbleShooter.ColoredBubbleBase>();
            blue.bubbleColorMask = QuameVio.BubbleShooter.BubbleColorMask.Blue;
            // Each call makes two pops (red, blue), two supers (fire, ice) and one win. Progress
            // builds up across all the mission types below on this one quest.
            void All() { quest.BubblePopped(red); quest.BubblePopped(blue); quest.SuperActivated("fire"); quest.SuperActivated("ice"); quest.WinLevel("fire"); }

            // The quest definition is static and is swapped before each call. Only the red pop
            // counts: progress 0 → 1.
            ActivePapaQuest.quest = new PapaQuestData { missionType = PapaMissionType.PopBubbles, color = { QuameVio.BubbleShooter.BubbleColorMask.Red } };
            All();
            Assert.Equal(1, quest.progress);
            // Only the ice super counts: 1 → 2.
            ActivePapaQuest.quest = new PapaQuestData { missionType = PapaMissionType.UseSuper, superType = { "ice" } };
            All();
            Assert.Equal(2, quest.progress);
            // The single win counts: 2 → 3.
            ActivePapaQuest.quest = new PapaQuestData { missionType = PapaMissionType.WinLevels };
            All();
            Assert.Equal(3, quest.progress);
            // With no colour listed, both pops count: 3 → 5.
            ActivePapaQuest.quest = new PapaQuestData { missionType = PapaMissionType.PopBubbles };
            All();
            Assert.Equal(5, quest.progress);
            // an expired quest has no time left; extending adds the extension cost's multiple
            Assert.True(quest.TimeRemaining() < TimeSpan.Zero);
            ActivePapaQuest.quest = new PapaQuestData { baseExtentionCost = 100 };
            quest.extentions = 1;
            // A base cost of 100 after one extension gives 200.
            Assert.Equal(200, quest.ExtentionCost());
        }

        [Fact]
        public void ChallengeRankGivesTheCrownsOfItsTier()
        {
            // The challenge window runs from a day ago to a day from now, so ranks can earn
            // crowns.
            ActiveChallengeData.challengeData = new ChallengeModeData { parsedStartTime = DateTime.UtcNow.AddDays(-1), parsedEndTime = DateTime.UtcNow.AddDays(1) };
            // With no reward tiers, ranks up to 100 earn one crown and rank 101 earns none.
            Assert.Equal(1, ChallengeManager.GetNumberOfCrownsBasedOnRank(100));
            Assert.Equal(0, ChallengeManager.GetNumberOfCrownsBasedOnRank(101));
            ActiveChallengeData.challengeData.rewards.Add(new ChallengeModeData.RewardDataForCrowns { from = 1, to = 3, amount = 3 });
            ActiveChallengeData.challengeData.rewards.Add(new ChallengeModeData.RewardDataForCrowns { from = 4, to = 100, amount = 1 });
            // Tier bounds are inclusive: ranks 1 and 3 both fall in the 1–3 tier for three crowns,
            // rank 4 opens the one-crown tier, and rank 101 falls outside every tier.
            Assert.Equal(3, ChallengeManager.GetNumberOfCrownsBasedOnRank(1));
            Assert.Equal(3, ChallengeManager.GetNumberOfCrownsBasedOnRank(3));
            Assert.Equal(1, ChallengeManager.GetNumberOfCrownsBasedOnRank(4));
            Assert.Equal(0, ChallengeManager.GetNumberOfCrownsBasedOnRank(101));
            // after the end no rank earns crowns
            ActiveChallengeData.challengeData.parsedEndTime = DateTime.UtcNow.AddMinutes(-1);
            // Moving the end a minute into the past makes even rank 1 earn nothing.
            Assert.Equal(0, ChallengeManager.GetNumberOfCrownsBasedOnRank(1));
        }

        [Fact]
        public void InfinityLevelsFollowThePlaylistsDifficultiesAndResume()
        {
            // Played levels per difficulty are passed by ref, so each pick sees what earlier calls
            // recorded.
            var played = new Dictionary<InfinityLevelDifficulty, List<int>>
            {
                { InfinityLevelDifficulty.Easy, new List<int>() }, { InfinityLevelDifficulty.Medium, new List<int>() }, { InfinityLevelDifficulty.Hard, new List<int>() },
            };
            var order = new List<string>();
            // Each highest-level value picks a difficulty: 0 gives Easy, 1 Hard? No — 1 gives
            // Medium, 2 Hard, 3 Medium, 9 Easy, 19 Hard, 20 Easy. Each pick here is level 1 of its
            // difficulty.
            foreach (int highest in new[] { 0, 1, 2, 3, 9, 19, 20 })
            {
                Assert.NotNull(InfinityModeLevelDatabase.GetInfinityLevel(highest, ref played));
                // loadedInfinityLevelInfo is a static "Difficulty,level" string set by each pick.
                order.Add(InfinityModeLevelDatabase.loadedInfinityLevelInfo);
            }
            Assert.Equal(new[] { "Easy,1", "Medium,1", "Hard,1", "Medium,1", "Easy,1", "Hard,1", "Easy,1" }, order);
            // Passing the stored "Hard,1" loads that level even with highest level 0, where Easy
            // would otherwise come first. This is how a saved infinity level resumes.
            Assert.NotNull(InfinityModeLevelDatabase.GetInfinityLevel(0, ref played, "Hard,1"));
            Assert.Equal("Hard,1", InfinityModeLevelDatabase.loadedInfinityLevelInfo);
        }
    }
}
