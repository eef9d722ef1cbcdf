// Flows that cross the areas built apart (title, map, gameplay, timed events): each played from the title through
// the start's commands with the replacement server and its CDN, as a returning player.
using System;
using System.Collections.Generic;
using System.IO;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using StandIn;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>
    /// Each test boots the game through World's commands and steers it with Run strings: clicks,
    /// taps, touch drags, waits, scene loads and screen dumps. It then checks the player data, the
    /// front popup, the active scene and the log lines gathered in m_log. The constructor hooks
    /// Host.Log before starting the replacement server, so everything from startup on is captured,
    /// and Dispose unhooks it before World's own cleanup. ReturnToTheMap, PlayFromTheMap, Popup and
    /// Until are the shared steps: reach the map with a chosen progress, play a level, read the
    /// front popup, and clear popups until the wanted one is in front.
    /// </summary>
    public class FlowTests : World, IDisposable
    {
        readonly StringWriter m_log = new StringWriter();

        public FlowTests()
        {
            Host.Log += OnLog;
            StartServer();
        }

        void OnLog(string line) { m_log.WriteLine(line); }

        /// <summary>
        /// IDisposable is listed again on this class, so the interface call xUnit makes after each
        /// test reaches this method. It hides World's Dispose and then calls it.
        /// </summary>
        public new void Dispose()
        {
            Host.Log -= OnLog;
            base.Dispose();
        }

        static LannodexPlayerData Player { get { return LannodexSaveService.Instance.playerData; } }

        /// <summary>Title → Play → the map, as a player who has finished level 0 and its map FTUE and `completed` more levels.</summary>
        void ReturnToTheMap(int highestLevelCompletedIndex)
        {
            BootGame();
            Run("wait 3");
            // The age gate is handled only when the screen dump shows it: Number2, then Number0,
            // then OK are clicked.
            if (Run("screen").Contains("AgeGatePopup(Clone)"))
            {
                Run("click Number2"); Run("click Number0"); Run("click OkayButton"); Run("wait 2");
            }
            // Progress is written after the title is up and before Play, so the map that Play
            // loads sees these values. The two FTUE fields mark level 0 and the Play-button
            // tutorial as done.
            Player.highestLevelCompletedIndex = highestLevelCompletedIndex;
            Player.smurfetteFtueLevelPlayed = true;
            Player.completedFtues.Add("lannodex_initial_ftue_play_button");
            Run("click PlayButton");
            Run("wait 8");
            // This passes only if the log shows the map scene being loaded within the 8-second
            // wait.
            Assert.Contains("Loading levelName " + CollectionScene.Name, m_log.ToString());
        }

        /// <summary>The map's Play, the level info's Play, then the level's shots straight up.</summary>
        void PlayFromTheMap(int shots)
        {
            Run("click m_playButton");
            Run("wait 3");
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 4");
            for (int shot = 0; shot < shots; shot++)
            {
                // Each shot presses at (540, 288), drags to (540, 1500), releases there and waits
                // 3 seconds before the next.
                Run("press 540 288"); Run("drag 540 1500"); Run("release 540 1500"); Run("wait 3");
            }
        }

        static string Popup()
        {
            // activePopup is cast to Component to read its GameObject name. "LosePopup(Clone)"
            // becomes "LosePopup", and no popup gives null, which is what Until(null) waits for.
            var popup = QuameVio.Popups.NewPopupService.Instance.activePopup as UnityEngine.Component;
            return popup == null ? null : popup.name.Replace("(Clone)", "");
        }

        /// <summary>Closes the popups in front (their OK/confirm/close button) until `popup` is in front; false if it never is.</summary>
        bool Until(string popup)
        {
            // There are at most eight rounds. An empty front waits 2 seconds; otherwise the first
            // listed button found on the front popup is clicked, found either at its indentation
            // in the screen dump or with GameObject.Find. Two popups over the wanted one take two
            // rounds. A popup with none of these buttons is never closed, so the loop ends false.
            for (int i = 0; i < 8; i++)
            {
                if (Popup() == popup)
                    return true;
                if (Popup() == null)
                    Run("wait 2");
                else
                    foreach (string button in new[] { "confirmButton", "m_OKButton", "OkButton", "m_okButton", "closeButton", "m_closeButton" })
                        if (Run("screen").Contains("    " + Popup() + "(Clone)\n      " + button) || UnityEngine.GameObject.Find(Popup() + "(Clone)/" + button) != null)
                        {
                            Run("click " + Popup() + "(Clone)/" + button);
                            Run("wait 2");
                            break;
                        }
            }
            return Popup() == popup;
        }

        [Fact]
        public void MinimapLevelLostGoesBackToTheTrackStart()
        {
            ReturnToTheMap(5);
            Until(null);
            Run("scene " + CollectionScene.Name); // the event's levels are downloaded once the player has its level
            Run("wait 8");
            Until(null);
            Run("click MinimapEventHud");
            Run("wait 2");
            Assert.True(Until("LannodexMinimapEventFTUEPopup"));
            Run("click LannodexMinimapEventFTUEPopup(Clone)/m_playButton");
            Run("wait 4");
            Run("click Level1");
            Run("wait 4");
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 3");
            var shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            // This confirms the level started from the minimap is flagged as a minimap level
            // before any shot is fired.
            Assert.True(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false));
            for (int shot = 0; shot < 30 && !shooter.GameIsOver; shot++)
            {
                // x steps through 140, 340, 540, 740 and 940, then repeats. Shots spread across
                // the board until the game is over or 30 shots are used.
                int x = 140 + 200 * (shot % 5);
                Run("press 540 288"); Run("drag " + x + " 1500"); Run("release " + x + " 1500"); Run("wait 3");
            }
            Run("wait 3");
            Assert.Equal("SecondChancePopup", Popup());
            Run("click SecondChancePopup(Clone)/closeButton");
            Run("wait 2");
            Run("click LosePopup(Clone)/closeButton");
            Run("wait 8");
            Assert.Equal(MiniMapScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("\"isMinimapLevel\":true,\"minimapId\":\"minimap_live\",\"miniMapLevelNumber\":1", m_log.ToString());
            Assert.Contains("\"minimapEffector\":\"SENT_BACK\"", m_log.ToString()); // the default cohort is rogue-like
            // The loss sends the event track back to its start, so the stored progress is 0.
            Assert.Equal(0, Player.activeMinimapEventProgress);
            Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt("currentLevelAttempts", 0)); // a minimap loss is no attempt at the player's level
        }

        [Fact]
        public void EditorTestPlaysABossLevelWithTheBossShooter()
        {
            BootGame();
            // The key is saved before the editor scene loads. After Play, the test expects
            // level_902 to run with a BossBubbleShooter.
            UnityEngine.PlayerPrefs.SetString("lastLoadedLevelKey", "level_902");
            Run("scene LannodexLevelEditor");
            Run("wait 1");
            {
                Run("click playButton");
                // RunUntil polls for up to 10 seconds for a LannodexTestGame to exist. Only then
                // are the shooter and its PlayMaker state checked.
                Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<LannodexTestGame>() != null, 10f));
                Run("wait 3");
                var shooter = UnityEngine.Object.FindObjectOfType<BossBubbleShooter>();
                Assert.NotNull(shooter);
                Assert.Equal("Wait For Shot", shooter.GetComponent<PlayMakerFSM>().ActiveStateName);
                Assert.Contains("m_bossImage [GargamelHead]", Run("screen"));
            }
        }

        [Fact]
        public void HeftysChallengeLevelWonSendsItsScoreAndShowsTheLeaderboard()
        {
            // The highest completed index is set one below MaxPlayableLevel.MaxLevelNumber. At
            // that progress, the test expects the challenge leaderboard popup to open by itself
            // once the map is reached.
            ReturnToTheMap(MaxPlayableLevel.MaxLevelNumber - 1);
            Assert.True(Until("HeftysChallengeLeaderboardPopup"));
            Until(null);
            Run("click ChallengeModeHud");
            Run("wait 3");
            Run("click HeftysChallengeLeaderboardPopup(Clone)/m_playButton");
            Run("wait 4");
            Assert.True(BaseGameInitializer.GetLevelConfiguration<bool>("isInfinity", false));
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 4");
            Run("press 540 288"); Run("drag 540 1500"); Run("release 540 1500"); // the first infinity level: one shot pops it
            Run("wait 8");
            // The score of 22 is checked in the log line written when the score is sent, and then
            // in the leaderboard popup's text.
            Assert.Contains("ChallengeId:heftys_live Score:22", m_log.ToString());
            Assert.Equal("HeftysChallengeLeaderboardPopup", Popup());
            Assert.Equal(1, ActiveChallengeData.playerRank);
            Assert.Contains("m_scoreText \"22\"", Run("screen"));
            Assert.Equal(1, Player.highestInfinityLevelCompleted);
            Run("click HeftysChallengeLeaderboardPopup(Clone)/m_homeButton");
            Run("wait 6");
            Assert.Equal(CollectionScene.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WonLevelCountsTheEventsAndGoesHomeToTheMap()
        {
            ReturnToTheMap(0);
            Assert.Equal(0, Player.activePapaQuestProgress);
            PlayFromTheMap(1); // level 2: its acorns are collected by one shot
            var shown = new List<string>();
            // The predicate always returns false, so this runs the full 5 seconds. It records each
            // popup name once, in the order the popups came to the front.
            Host.RunUntil(() =>
            {
                var popup = QuameVio.Popups.NewPopupService.Instance.activePopup as UnityEngine.Component;
                if (popup != null && !shown.Contains(popup.name))
                    shown.Add(popup.name);
                return false;
            }, 5f);
            Assert.Equal(new[] { "SeasonalEventVictoryFlowPopup(Clone)", "PapaQuestVictoryFlowPopup(Clone)", "MissionTallyPopup(Clone)" }, shown);
            Assert.Contains("MissionTallyPopup(Clone)", Run("screen"));
            Run("click MissionTallyPopup(Clone)/m_regularButtonsParent/m_homeButton");
            Run("wait 10");
            // There are two map loads: one from ReturnToTheMap and one after Home.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(m_log.ToString(), "Loading levelName " + CollectionScene.Name).Count);
            // Winning level 2 moves the index from 0 to 1. The map then shows level 3 and still
            // five hearts.
            Assert.Equal(1, Player.highestLevelCompletedIndex);
            Assert.Equal(1, Player.activePapaQuestProgress);
            Assert.Equal(1, Player.activeSeasonalEventProgress);
            string screen = Run("screen");
            Assert.Contains("m_levelText \"3\"", screen);
            Assert.Contains("m_countText \"5\"", screen);
            Assert.Contains("SeasonalEventHud", screen);
        }

        [Fact]
        public void LostLevelQuitCostsAHeartOnTheMap()
        {
            // An index of -1 means no level is completed, so the map's Play starts level 1.
            ReturnToTheMap(-1);
            Assert.Contains("m_countText \"5\"", Run("screen"));
            PlayFromTheMap(3); // level 1: no shot straight up matches
            Run("wait 2");
            Run("click SecondChancePopup(Clone)/closeButton");
            Run("wait 2");
            Run("click LosePopup(Clone)/closeButton");
            Run("wait 8");
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(m_log.ToString(), "Loading levelName " + CollectionScene.Name).Count);
            // Quitting the lost level takes one heart: 5 hearts before, 4 after.
            Assert.Contains("m_countText \"4\"", Run("screen"));
            Assert.Equal(-1, Player.highestLevelCompletedIndex);
        }

        [Fact]
        public void NewPlayersFirstMinutesShowNoLocalizationIds()
        {
            BootGame();
            // Every step's output, and a screen dump after it, is appended to seen. The checks
            // below search it for a "no active object" reply, for each listed popup, and for
            // quoted text that starts with a space, such as " Push_X", or holds two spaces in a
            // row.
            string seen = Run("wait 4");
            // The steps answer the age gate and open the exit popup with Escape, then cancel it.
            // They play the first level, then walk through the tallies, event popups and tutorials
            // on the map, ending with a shot after the level info's Play.
            foreach (string step in new[] { "click Number2", "click Number0", "click OkayButton", "wait 1", "key Escape", "wait 1", "click CancelButton", "click PlayButton", "wait 6",
                "press 540 288", "drag 540 1500", "release 540 1500", "wait 8", "click MissionTallyPopup(Clone)/m_collectButtonParent/m_collectButton", "wait 10",
                "click SeasonalEventFTUEPopup(Clone)/m_OKButton", "wait 2", "click SeasonalEventPopup(Clone)/closeButton", "wait 2", "click FtuePapaQuests(Clone)/closeButton",
                "wait 2", "click PapaQuestPopup(Clone)/closeButton", "wait 2", "tap 540 960", "wait 2", "tap 540 960", "wait 2", "click m_unlockButton", "wait 8",
                "click PressPlayFTUE(Clone)/confirmButton", "wait 8", "click LevelInfoPopup(Clone)/confirmButton", "wait 4", "press 540 288", "drag 100 1800", "release 100 1800", "wait 4" })
                seen += Run(step) + Run("screen");
            Assert.DoesNotContain("no active object", seen);
            foreach (string popup in new[] { "ExitPopup", "MissionTallyPopup", "SeasonalEventPopup", "PapaQuestPopup", "CinematicPopup", "LevelInfoPopup", "FtueOnePanelPopup" })
                Assert.Contains(popup + "(Clone)", seen);
            // Localization.GetText answers " <id>" for an id the CSV lacks: a text that starts with it or holds it after a space
            Assert.Empty(System.Text.RegularExpressions.Regex.Matches(seen, "(?m)^.*\"( |[^\"\n]*  )[^\"\n]*\"$"));
        }
    }
}
