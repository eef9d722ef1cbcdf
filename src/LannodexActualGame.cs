/*
 * Runs one bubble shooter level from the pre-level info popup, through play, to the win or lose
 * popup chains, and then sends the player to the next level, the collection scene or the minimap
 * scene. Init either opens the level info popup or, for levelIndex -1, starts at once; the play
 * event builds or reloads the bubble shooter, applies the pre-level boosters and starts the game.
 * On a win, HandleWinEventStart records progress and saves, then Win walks a chain of victory
 * popups in which the boss, seasonal and quest popup close handlers call OpenNextVictoryPopup
 * again, and flags stop any of those three from showing twice. On a loss, the second chance popup
 * offers a coin purchase, a one-time freebee or a rewarded video; declining costs a heart and
 * leads to the lose popup, a replay or the no-hearts store flow. Most popup open methods subscribe
 * handlers that a matching close method removes, and app pause and resume take a heart and give it
 * back while a started level is left in the background.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using QuameVio.Frameworks.Events;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.AssetBundleLoader;
using QuameVio.Popups;
using QuameVio.Lannodex;
using Sony;
using QuameVio.Frameworks;
using QuameVio.Frameworks.Localization;
using QuameVio.ServerService;
using System.Collections;
using QuameVio.MinimapEvent;
using QuameVio.ExampleProject;
using Facebook.Unity;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Overrides the Game base's Bind, Init, Win, Lose, Replay, Pause, Update and GoToWorldMap
    /// hooks. Init(ILevelData) reads levelIndex and both mode flags, so the owner has to set them
    /// before that call.
    /// </summary>
    public class LannodexActualGame : QuameVio.ExampleProject.Game
    {

        [SerializeField] MivilinDatabase m_mivilinDatabase;

        /// <summary>
        /// Scene loaded by GoToLannodexMiniMapScene, which the minimap win, level info cancel,
        /// replay and world-map exits all reach when isMinimapLevel is true.
        /// </summary>
        private const string m_minimapSceneName = "LannodexMiniMap";

        /// <summary>
        /// Read from the loaded game constants on each access, so HandleNoHeartsPopupConfirmEvent
        /// compares and charges the current "HEART_COST" value rather than a copy cached at start.
        /// </summary>
        private int m_refillHeartCoinPrice
        {
            get
            {
                return GameConstants.GetInt("HEART_COST");
            }
        }
        [SerializeField]
        string m_collectionSceneName = "Collection";
        /// <summary>
        /// Every access goes through the LannodexSaveService singleton; changes to playerData made
        /// in this class reach storage only when a later Save call runs.
        /// </summary>
        protected LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }
        /// <summary>
        /// Zero-based index of the level being played; shown and reported level numbers use
        /// levelIndex + 1, so index 4 appears as level 5. A value of -1 starts play without the
        /// info popup and makes ApplicationPause skip its heart handling.
        /// </summary>
        public int levelIndex { get; protected set; }
        /// <summary>
        /// When true, a win clears the saved in-progress infinity level, raises
        /// highestInfinityLevelCompleted, takes the next level from InfinityModeLevelDatabase and
        /// ends the victory chain on the leaderboard popup.
        /// </summary>
        public bool isInfinityLevel
        {
            get
            {
                return m_isInfinityLevel;
            }
            set
            {
                m_isInfinityLevel = value;
            }
        }
        /// <summary>
        /// When true, exits go to the minimap scene instead of the collection scene, wins and
        /// losses are recorded with LannodexMinimapEventService, and highestLevelCompletedIndex and
        /// lastLevelCompleted are left unchanged on a win.
        /// </summary>
        public bool isMinimapLevel
        {
            get
            {

                return m_isMinimapLevell;
            }
            set
            {
                m_isMinimapLevell = value;
            }
        }
        private RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Looks the attachment up with FindObjectOfType on first use and caches it. While none
        /// exists in the scene, each access searches again and returns null, which the close
        /// methods log.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }
        /// <summary>
        /// Created in Awake, bound to the level info popup while that popup is open, and finished
        /// in FinishEverything before the next level loads.
        /// </summary>
        BoosterHelper m_boosterHelper;
        /// <summary>
        /// Set by the rewarded video handlers just before they call the normal buy or confirm
        /// handler, which then skips the coin check and the charge. That handler clears the flag
        /// once it has granted the reward.
        /// </summary>
        private bool isRewardingFreeItem;


        /// <summary>
        /// Number of coin-paid second chances in this level. It selects the cost tier in
        /// secondChanceCoinCost and the booster gifts handed out in OnSecondChancePopupBuyClicked,
        /// and InitializeBubbleShooter resets it to 0.
        /// </summary>
        private int secondChancesBought;

        /// <summary>
        /// Localization key for the share message; its text is passed through string.Format with
        /// the one-based level number as argument {0}.
        /// </summary>
        private const string FB_WIN_SHARE_TEXT_KEY = "FB_Win_Share";

        [SerializeField] private BossBubbleShooter m_bossBubbleShooterPrefab;

        /// <summary>
        /// Read in Init to take a snapshot of quest progress, handed to the shooter when play
        /// starts, and read again after a win to decide whether the quest victory popup shows.
        /// </summary>
        public PapaQuestService m_papaQuestService;
        /// <summary>
        /// Set once the player confirms quitting mid-level. The lose popup then sends the quit IAM
        /// key instead of the retry key, and the lose handlers record QUIT instead of LOST.
        /// </summary>
        protected bool didJustQuit;
        /// <summary>
        /// Marks that a heart has already been taken for this level, so ApplicationPause does not
        /// charge a second one.
        /// </summary>
        protected bool didDeductLife;
        /// <summary>
        /// Tells a heart taken by backgrounding the app apart from one taken by quitting or losing;
        /// only a heart taken on pause is given back on resume.
        /// </summary>
        private bool m_didDeductLifeOnPause;
        [SerializeField] IconDatabase m_iconDatabase;
        [SerializeField] BoosterDatabase m_boosterDatabase;

        [SerializeField] UnityEngine.AudioClip m_victorySFX;
        /// <summary>
        /// Assigned only by the Init overload that takes an IHeartService; the quit, lose, pause
        /// and no-hearts flows dereference it.
        /// </summary>
        protected IHeartService heartService;
        /// <summary>
        /// Both events start with empty lambdas, so they can be raised without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event Action<MivilinLevelInfoPopup> LevelInfoPopupOpened = a => { };
        public event Action<MivilinLevelInfoPopup> LevelInfoPopupClosed = a => { };
        /// <summary>
        /// Snapshots taken in Awake. If the quest was already complete when the level began, its
        /// victory popup is skipped, and the seasonal flag is passed to the seasonal popup.
        /// </summary>
        private bool m_didStartGameWithPapaQuestCompleted;
        private bool m_didStartGameWithSeasonalQuestCompleted;
        /// <summary>
        /// Holds whichever of the three warning popups OpenQuitConfirmationPopup picked, so
        /// CloseQuitConfirmationPopup unsubscribes from that same instance.
        /// </summary>
        private ConfirmCancelPopup m_quitConfirmationPopup;

        private ChallengeManager _mChallengeManager;

        /// <summary>
        /// bubbleShooter cast to LannodexBubbleShooter, assigned in HandleLevelInfoPlayEvent.
        /// ConsumePrelevelBoosters, OpenSecondChancePopup and OpenMissionTallyScreen dereference
        /// it, so play must have started before they run.
        /// </summary>
        private LannodexBubbleShooter mivilinShooter;
        private bool m_isInfinityLevel;
        private bool m_isMinimapLevell;

        /// <summary>
        /// Filled from the "startBoosters" level configuration by ConsumePrelevelBoosters; null
        /// when the level was started without pre-level boosters.
        /// </summary>
        public HashSet<BoosterType> prelevelBoosters { get; private set; }
        /// <summary>
        /// Handed to the shooter together with the pre-level boosters, so it has to be assigned
        /// before play starts.
        /// </summary>
        public Animator starShowerAnimator { get; set; }

        /// <summary>
        /// Quest completion is captured here, before any level progress is made, because the
        /// victory flow compares against these values after a win. The UserLevelStats tracking
        /// started here is finished by the win or lose handlers.
        /// </summary>
        void Awake()
        {
            m_boosterHelper = new BoosterHelper();
            UserLevelStats.BeginTracking();
            m_didStartGameWithPapaQuestCompleted = PapaQuestService.instance.hasCompletedQuest;
            m_didStartGameWithSeasonalQuestCompleted = SeasonalEventManager.HasCompletedSeasonalEvent;
        }

        /// <summary>
        /// Forwards the award to the booster helper, which is bound to the level info popup only
        /// while that popup is open.
        /// </summary>
        public void HandleRandomBoosterAwarded(BoosterType type)
        {
            m_boosterHelper.HandleRandomBoosterAwarded(type);
        }
        /// <summary>
        /// WinEventStart can only be hooked once a shooter exists, which is why
        /// HandleLevelInfoPlayEvent calls Bind after creating it. Unbind removes the same handler;
        /// each extra Bind without an Unbind would make HandleWinEventStart run once more per win.
        /// </summary>
        protected override void Bind()
        {
            if (bubbleShooter)
            {
                bubbleShooter.WinEventStart += HandleWinEventStart;
            }
            base.Bind();

        }

        protected override void Unbind()
        {
            if (bubbleShooter)
            {
                bubbleShooter.WinEventStart -= HandleWinEventStart;
            }
            base.Unbind();
        }

        /// <summary>
        /// Counts each configured pre-level booster as used. It raises totalBoostersUsed and the
        /// shooter's used-booster tally, which RefundBoosters later returns, and sets
        /// UserLevelStats flags for MoreBubbles and StarShower. Because the source is a HashSet,
        /// each type counts at most once; for {SuperFill, StarShower}, totalBoostersUsed grows by
        /// 2. Unknown types are only logged.
        /// </summary>
        private void ConsumePrelevelBoosters()
        {
            prelevelBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>("startBoosters");
            if (prelevelBoosters == null)
            {
                return;
            }
            // The shooter has to get the booster set and animator before play starts, so this
            // method has to run after mivilinShooter is assigned and before StartGame.
            mivilinShooter.prelevelBoosters = prelevelBoosters;
            mivilinShooter.starShowerAnimator = starShowerAnimator;

            foreach (BoosterType type in prelevelBoosters)
            {
                if ( type == BoosterType.SuperFill )
                {
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.SuperFill);
                }
                else if ( type == BoosterType.MoreBubbles )
                {
                    UserLevelStats.boostersUsed_extraBubbles = true;
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.MoreBubbles);
                }
                else if ( type == BoosterType.StarShower )
                {
                    UserLevelStats.boostersUsed_starShower = true;
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.StarShower);
                } 
                else
                {
                    LogIt.Error(this, "LannodexActualGame doesn't know how to deal with pre-level booster " + type);
                }
            }
        }

        /// <summary>
        /// Stores the level index and heart service that the quit, lose and pause flows use, then
        /// hands the remaining services to the base Init.
        /// </summary>
        public virtual void Init(int levelIndex, ILevelData lData, IHeartService heartService, Popups.IPopupService popupService, MivilinInventory inventory, LannodexGameplayHud hud)
        {
            this.levelIndex = levelIndex;
            this.heartService = heartService;

            base.Init(lData, popupService, inventory, hud);
        }

        ILevelData m_levelData;

        /// <summary>
        /// Each flag stops its victory popup from showing twice in one win. OpenNextVictoryPopup is
        /// re-entered from each close handler, and without these flags the chain would reopen the
        /// same popup forever.
        /// </summary>
        bool m_hasShownBossBeatenPopup;
        bool m_hasShownLevelsChallengeVictoryPopup;
        bool m_hasShownPapasQuestVictoryPopup;

        /// <summary>
        /// Sets up analytics state and either opens the level info popup or starts play at once.
        /// Quest and seasonal progress are captured here so the victory popups can show how much
        /// the level added.
        /// </summary>
        public override void Init(ILevelData lData)
        {
            m_levelData = lData;

            LogIt.Log("LannodexActualGame.Init()");

            LogIt.Warn("Need to move the AudioListener somewhere else.");

            // Assigns rather than adds the callback, so it replaces any earlier one. Each
            // inventory change stamps the time as whole Unix seconds; a change 100 seconds after
            // 1970-01-01 UTC would store 100.
            SaveService.playerData.boosterInventory.onInventoryUpdated = () =>
            {
                SaveService.playerData.boosterInventoryUpdatedOn = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            };



            // Passing -1 to the play handler tells it the popup was never opened, so it skips
            // closing the popup and the play-clicked funnel event.
            if (levelIndex != -1)
            {
                OpenLevelInfoPopup();
            }
            else
            {
                HandleLevelInfoPlayEvent(-1);
            }

            // Captured before play so HasPapaQuestProgress and the quest popup can compare against
            // the progress after the win.
            if (m_papaQuestService.missionIsInProgress)
            {
                m_pQuestProgressBeforeLevel = m_papaQuestService.GetCurrentQuestState().progress;
            }

            if (SeasonalEventManager.seasonalEventInProgress && SeasonalEventManager.GetCurrentSeasonalEventState() != null)
            {
                m_pSeasonalEventProgressBeforeLevel = SeasonalEventManager.GetCurrentSeasonalEventState().progress;

            }

            UserLevelStats.isHeftyLevel = m_isInfinityLevel;
            if (m_isInfinityLevel)
            {
                // loadedInfinityLevelInfo is comma-separated, with the difficulty first and the
                // level number second; a value such as "hard,12" gives difficulty "hard" and
                // number 12. Convert.ToInt32 throws if the second field is not an integer, and a
                // missing field throws on the index.
                string[] levelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');
                UserLevelStats.heftyLevelDifficulty = levelInfo[0];
                UserLevelStats.heftyLevelNumber = Convert.ToInt32(levelInfo[1]);
            }


            UserLevelStats.isMinimapLevel = m_isMinimapLevell;
            if (m_isMinimapLevell)
            {
                // One-based, so minimap level index 0 is reported as 1.
                UserLevelStats.minimapLevelNumber = levelIndex + 1;
                MinimapEventData eData = MinimapEventManager.Instance.GetActiveEvent();
                // Returning here only leaves minimapId unset, because this is the last step of
                // Init.
                if (eData == null)
                {
                    LogIt.Error(this, "null eData when an active minimap event was expected.");
                    return;
                }
                UserLevelStats.minimapId = eData.ID;
            }
        }

        /// <summary>
        /// The second chance popup opens before the fail request is sent. Boss modes use their own
        /// IAM key; in both keys "amount" is currentLevelAttempts + 1, so 2 stored attempts report
        /// "3".
        /// </summary>
        protected override void Lose()
        {
            OpenSecondChancePopup();


            UserLevelStats.StopFPS();

            if (m_levelData.GameMode == GameMode.BossWithNpc.ToString() || m_levelData.GameMode == GameMode.BossOnly.ToString())
            {
                string key = "iam.game.bossLevelFail";
                Dictionary<string, string> details = new Dictionary<string, string>();
                details.Add("levelNumber", (levelIndex + 1).ToString());
                details.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());
                Sony.IAM.Request(key, details);
            }
            else
            {
                string key = "iam.game.levelFail";
                Dictionary<string, string> details = new Dictionary<string, string>();
                details.Add("levelNumber", (levelIndex + 1).ToString());
                details.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());
                Sony.IAM.Request(key, details);
            }
        }

        /// <summary>
        /// Runs when the shooter raises WinEventStart, ahead of the Win popups, and saves with
        /// Save(true) so progress is stored even if the popup chain is left early. Math.Max keeps
        /// the highest index: replaying index 5 with 7 stored leaves 7.
        /// </summary>
        void HandleWinEventStart()
        {

            UserLevelStats.FinishTracking(LevelOutcome.WON, false);

            Sony.Analytics.SetUserLevel(levelIndex + 1);

            if (!isMinimapLevel && !isInfinityLevel)
            {
                SaveService.playerData.highestLevelCompletedIndex = Mathf.Max(SaveService.playerData.highestLevelCompletedIndex, levelIndex);
            }

            // The NPC id is stored both as not yet awarded and as dialog not yet spoken; an empty
            // id means no NPC is recruited, which OpenMissionTallyScreen checks with
            // IsNullOrEmpty.
            LannodexBubbleShooter lannodexShooter = bubbleShooter as LannodexBubbleShooter;
            if (lannodexShooter == null)
            {
                LogIt.Error("ActualGame", "mivilinShooter is null");
            }
            else
            {
                LogIt.Log("Player is collecting npcId " + lannodexShooter.npcIdToCollect);
                SaveService.playerData.missionNpcNotYetAwarded = lannodexShooter.npcIdToCollect;
                SaveService.playerData.MissionNpcDialogNotYetSpoken = lannodexShooter.npcIdToCollect;

            }

            // lastLevelCompleted is one-based, while highestLevelCompletedIndex above stays
            // zero-based; winning index 5 stores 6 here and 5 above.
            if (!isMinimapLevel && !isInfinityLevel)
            {
                SaveService.playerData.lastLevelCompleted = levelIndex + 1;
            }

            if (isMinimapLevel)
            {
                LannodexMinimapEventService.Instance.RecordLevelWin(levelIndex + 1);
            }

            SaveService.Save(true);
        }

        /// <summary>
        /// Stops level effects, updates infinity progress, sends IAM and Facebook app events,
        /// saves, resets the attempt counter and starts the victory popup chain.
        /// </summary>
        protected override void Win()
        {
            UserLevelStats.StopFPS();

            GameplayHudSlide.SlideOut();

            // Slides the launcher out by clearing its animator bool; a launcher without an
            // Animator skips this step.
            Animator anim = bubbleShooter.BubbleLauncher.GetComponent<Animator>();
            if (anim)
            {
                anim.SetBool("SildeIn", false);
            }

            // Clearing the saved in-progress level and raising highestInfinityLevelCompleted is
            // what lets PrepNextLevel fetch the following infinity level.
            if (isInfinityLevel)
            {
                SaveService.playerData.currentInfinityLevelInfo = string.Empty;
                SaveService.playerData.highestInfinityLevelCompleted++;
            }

            if (isInfinityLevel)
            {
                // The static loadedInfinityLevelInfo is not cleared above, so it still describes
                // the level just won and gives the level number for the request.
                string[] levelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');
                int heftyLevelNumber = Convert.ToInt32(levelInfo[1]);

                string key = "iam.heftychallenge.levelWin";
                Dictionary<string, string> details = new Dictionary<string, string>();
                details.Add("levelNumber", heftyLevelNumber.ToString());
                Sony.IAM.Request(key, details);
            }
            else
            {
                string key = "iam.game.levelWin";
                Dictionary<string, string> details = new Dictionary<string, string>();
                details.Add("levelNumber", (levelIndex + 1).ToString());
                Sony.IAM.Request(key, details);
            }

            // Facebook app events are logged only for levels 5 to 15 and level 37; levelIndex 9
            // logs "level_complete_10", and index 36 logs "level_complete_37".
            int fbLevel = levelIndex + 1;
            if (fbLevel >= 5 && fbLevel < 16 || fbLevel == 37)
            {
                FB.LogAppEvent(
                    "level_complete_" + fbLevel
                );
            }

            SaveService.Save(false);

            // Index 0 and the popup-less index -1 both count as winning the first level for the
            // funnel.
            if (levelIndex == 0 || levelIndex == -1)
            {
                Sony.Analytics.Funnel_event(FunnelEvents.WIN_FIRST_LEVEL);
            }
            // Resets the attempt counter kept in PlayerPrefs, which is a separate store from
            // playerData.currentLevelAttempts used in the IAM details.
            PlayerPrefs.SetInt("currentLevelAttempts", 0);

            AudioManager.instance.StopBackgroundMusic(0.1f);
            AudioManager.instance.PlaySoundEffect(m_victorySFX);

            OpenNextVictoryPopup();
        }


        /// <summary>
        /// Opens the boss popup; its close handler closes it and moves on to the next victory
        /// popup.
        /// </summary>
        void OpenBossBeatenPopup()
        {
            BossBeatenPopup bossBeatenPopup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
            bossBeatenPopup.CloseEvent += HandleCloseBossBeatenPopup;
            popupService.OpenAndCloseOthers(bossBeatenPopup);
        }

        void HandleCloseBossBeatenPopup()
        {
            CloseBossBeatenPopup();
            OpenNextVictoryPopup();
        }

        /// <summary>
        /// Unsubscribes before closing so a later open of the same pooled popup does not call the
        /// handler twice.
        /// </summary>
        void CloseBossBeatenPopup()
        {
            BossBeatenPopup bossBeatenPopup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
            bossBeatenPopup.CloseEvent -= HandleCloseBossBeatenPopup;
            popupService.ClosePopup(bossBeatenPopup);
        }

        /// <summary>
        /// Shows the minimap win popup with the total tracked bubbles when the HUD is a
        /// LannodexGameplayHud; closing it ends the victory chain by loading the minimap scene.
        /// </summary>
        void OpenMinimapEventWinPopup()
        {
            LannodexMinimapEventWinPopup popup = popupService.GetPopup<LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
            popup.CloseEvent += HandleCloseLannodexMinimapEventWinPopup;

            LannodexGameplayHud gameplayHud = this.gameplayHud as LannodexGameplayHud;
            if (gameplayHud != null)
            {
                popup.PopuplateData(gameplayHud.bubbleObjectiveHud.TotalTrackedBubbles);
            }

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCloseLannodexMinimapEventWinPopup()
        {
            CloseMinimapEventWinPopup();
            GoToLannodexMiniMapScene();
        }

        /// <summary>
        /// Removes the close handler before closing the popup so a later open does not subscribe it
        /// a second time.
        /// </summary>
        void CloseMinimapEventWinPopup()
        {
            LannodexMinimapEventWinPopup popup = popupService.GetPopup<LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
            popup.CloseEvent -= HandleCloseLannodexMinimapEventWinPopup;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Tears down the HUD, shooter and booster helper, writes the next level into
        /// BaseGameInitializer's level configuration, and then reloads the active scene through the
        /// loading screen.
        /// </summary>
        void GoToNextLevel()
        {
            FinishEverything();

            PrepNextLevel();

            LogIt.Warn("Reloading Gameplay scene. TODO: Reuse the current scene.");
            var scene = SceneManager.GetActiveScene().name;
            LoadingScreen.LoadLevel(scene);
        }

        /// <summary>
        /// The booster helper is finished along with the HUD and shooter so nothing from this level
        /// stays bound when the scene reloads.
        /// </summary>
        void FinishEverything()
        {
            hud.Finish();
            bubbleShooter.Finish();
            m_boosterHelper.Finish();
        }

        /// <summary>
        /// In the normal branch, levelIndex advances by one and data is fetched by the one-based
        /// number: finishing index 4 sets index 5 and loads GetLevelData(6). In the infinity
        /// branch, the next level comes from highestInfinityLevelCompleted, and its info string is
        /// saved to playerData so the run can be resumed.
        /// </summary>
        void PrepNextLevel()
        {
            hud.isOn = false;

            if (!isInfinityLevel)
            {
                levelIndex += 1;
                m_levelData = LevelDatabase.GetLevelData(levelIndex + 1);
                BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
            }
            else
            {
                // infinityLevelsPlayed is passed by ref, so the database can update the played
                // record in playerData directly; the Save that follows stores it.
                m_levelData = InfinityModeLevelDatabase.GetInfinityLevel(SaveService.playerData.highestInfinityLevelCompleted, ref SaveService.playerData.infinityLevelsPlayed, "");
                if (m_levelData == null)
                {
                    LogIt.Error("LannodexActualGame", "Infinity Leveldata is null");
                }
                SaveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
                SaveService.Save(false);

                BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
                BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
                BaseGameInitializer.SetLevelConfiguration("levelIndex", SaveService.playerData.highestLevelCompletedIndex);
            }
        }


        void HandleFacebookShareEvent(IShareResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                LogIt.Warn("Facebook share success.");
                return;
            }

            LogIt.Error("LannodexACtualGame", "Facebook share failed. Error reason:" + result.Error.ToString());
        }

        void HandleFacebookLoginSuccessEvent()
        {
            FbService.instance.LoginSuccessEvent -= HandleFacebookLoginSuccessEvent;
            LannodexSaveService.cloudSyncSuccessful = false;
        }

        /// <summary>
        /// Closes every popup and waits until the popup service has finished transitioning and has
        /// no active popup, then waits for the end of the frame and 0.2 seconds before raising the
        /// no-internet event. Dismissing that event reopens the mission tally screen.
        /// </summary>
        IEnumerator ReportNoInternet()
        {
            popupService.CloseAllPopups();
            yield return new WaitWhile(() => popupService.isTransitioning || popupService.activePopup != null);
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.2f);
            NetworkServiceErrorHandler.CallGenericNoInternetEvent(OpenMissionTallyScreen);
        }

        /// <summary>
        /// Progress values captured in Init, before the level was played.
        /// </summary>
        int m_pSeasonalEventProgressBeforeLevel;
        int m_pQuestProgressBeforeLevel;

        /// <summary>
        /// Passes the pre-level progress and the start-of-level completion flag so the popup can
        /// show the change; closing it returns to the victory chain.
        /// </summary>
        void OpenSeasonalEventProgressPopup(ActiveSeasonalEvent currentSeasonalEvent)
        {
            SeasonalEventVictoryFlowPopup popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
            popup.CloseEvent += HandleCloseSeasonEventProgressPopup;
            popup.PopulateData(currentSeasonalEvent, m_pSeasonalEventProgressBeforeLevel, m_didStartGameWithSeasonalQuestCompleted);
            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCloseSeasonEventProgressPopup()
        {
            CloseSeasonalEventProgressPopup();
            OpenNextVictoryPopup();
        }

        /// <summary>
        /// Unsubscribes before closing so a reopened popup does not call the handler twice.
        /// </summary>
        void CloseSeasonalEventProgressPopup()
        {
            SeasonalEventVictoryFlowPopup popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
            popup.CloseEvent -= HandleCloseSeasonEventProgressPopup;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Returns false when there is no quest or when the quest was already complete at level
        /// start; otherwise it returns true only when progress rose during the level. Progress 3
        /// before and 4 after gives true; 4 and 4 gives false.
        /// </summary>
        private bool HasPapaQuestProgress()
        {
            ActivePapaQuest currentQuestState = m_papaQuestService.GetCurrentQuestState();
            if (currentQuestState == null)
            {
                return false;
            }

            if (m_didStartGameWithPapaQuestCompleted)
            {
                return false;
            }

            return m_pQuestProgressBeforeLevel < currentQuestState.progress;
        }

        /// <summary>
        /// Unlike the other victory popups, this one opens at the front of the queue instead of
        /// closing the others.
        /// </summary>
        void OpenPapaQuestVictoryFlowPopup()
        {
            ActivePapaQuest currentQuestState = m_papaQuestService.GetCurrentQuestState();
            PapaQuestVictoryFlowPopup popup =
            popupService.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            popup.CloseEvent += HandleClosePapaQuestVictoryFlowPopup;
            popup.PopulateData(currentQuestState, m_pQuestProgressBeforeLevel);
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void HandleClosePapaQuestVictoryFlowPopup()
        {
            ClosePapaQuestVictoryFlowPopup();
            OpenNextVictoryPopup();
        }

        /// <summary>
        /// Removes the close handler before closing so the next open subscribes it only once.
        /// </summary>
        void ClosePapaQuestVictoryFlowPopup()
        {
            PapaQuestVictoryFlowPopup popup =
           popupService.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            popup.CloseEvent -= HandleClosePapaQuestVictoryFlowPopup;
            popupService.ClosePopup(popup);
        }


        /// <summary>
        /// The view model's three callbacks decide where the flow goes next: close leads to the
        /// collection scene, share to the native share sheet, and next to the next level or to the
        /// collection scene past the last playable level. A non-empty npcIdToCollect marks the NPC
        /// as recruited.
        /// </summary>
        void OpenMissionTallyScreen()
        {
            MissionTallyPopupView popup =
            popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");
            int? dailyGiftDay = SaveService.playerData.GetDailyGiftDay();
            SaveService.Save(false);

            bool didRecruitNpc = !String.IsNullOrEmpty(mivilinShooter.npcIdToCollect);
            IMissionTallyPopupViewModel viewModel =
            new MissionTallyPopupViewModel(levelIndex + 1,
                                           didRecruitNpc,
                                           dailyGiftDay,
                                           m_iconDatabase,
                                           OnMissionTallyCloseClicked,
                                           OnMissionTallyShareClicked,
                                           OnMissionTallyNextClicked);

            popup.ViewModel = viewModel;
            popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Compares the zero-based levelIndex against MaxLevelNumber: with a value of 50, index 49
        /// goes on to the next level and index 50 goes to the collection scene.
        /// </summary>
        void OnMissionTallyNextClicked()
        {
            if (levelIndex >= MaxPlayableLevel.MaxLevelNumber)
            {
                CloseMissionTallyScreen();
                GoToCollectionScene();
            }
            else
            {
                CloseMissionTallyScreen();
                GoToNextLevel();
            }
        }
        void OnMissionTallyCloseClicked()
        {
            CloseMissionTallyScreen();
            GoToCollectionScene();
        }
        /// <summary>
        /// When offline, the coroutine shows the no-internet message and then reopens the tally.
        /// Otherwise the localized text gets the one-based level number, and the app name is
        /// localized when its key exists, else the raw key is used. A missing image path is only
        /// logged, and the share still runs.
        /// </summary>
        void OnMissionTallyShareClicked()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                StartCoroutine(ReportNoInternet());
                return;
            }

            string text = Localization.GetText(FB_WIN_SHARE_TEXT_KEY);
            string levelString = (levelIndex + 1).ToString();
            text = string.Format(text, levelString);

            string imagePath = DownloadManager.Instance.GetLocalPath("AppIcon_e.png");
            if (string.IsNullOrEmpty(imagePath))
            {
                LogIt.Error(this, "null imagePath when sharing");
            }

            string gameNameKey = "Lannodex Bubble Story";
            if (Localization.HasTextId(gameNameKey))
            {
                gameNameKey = Localization.GetText(gameNameKey);
            }
            else
            {
                LogIt.Error(this, "Missing localization for " + gameNameKey);
            }

            NativeShare.Share(text, imagePath, "https://page.example/game/", gameNameKey);
        }
        /// <summary>
        /// Closes the tally without removing anything, because its callbacks are held by a view
        /// model that is rebuilt on each open.
        /// </summary>
        void CloseMissionTallyScreen()
        {
            MissionTallyPopupView popup =
            popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");
            popupService.ClosePopup(popup);

        }

        /// <summary>
        /// Close, home and collect all lead to the collection scene; only play continues, through
        /// GoToNextLevel and the infinity branch of PrepNextLevel. DailyGiveActive falls back to 0
        /// when there is no daily gift day.
        /// </summary>
        void OpenHeftysLeaderboardPopup()
        {
            HeftysChallengeLeaderboardPopup popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
            popup.CloseEvent += HandleHomeButtonClickHeftysLeaderboard;
            popup.PlayButtonClickedEvent += HandlePlayButtonClickHeftysLeaderboard;
            popup.HomeButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
            popup.CollectButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
            popup.InitPopup(ChallengeManager.GetCurrentChallengeState(), SaveService.playerData.playerId, true);
            int? dailyGiftDay = SaveService.playerData.GetDailyGiftDay();
            if (dailyGiftDay != null)
            {
                popup.DailyGiveActive = (int)dailyGiftDay;
            }
            else
            {
                popup.DailyGiveActive = 0;
            }
            popupService.OpenAndCloseOthers(popup);
        }

        void HandlePlayButtonClickHeftysLeaderboard()
        {
            CloseHeftysLeaderboardPopup();
            GoToNextLevel();
        }
        void HandleHomeButtonClickHeftysLeaderboard()
        {
            CloseHeftysLeaderboardPopup();
            GoToCollectionScene();
        }
        /// <summary>
        /// Removes all four handlers, including the one handler subscribed to three events, before
        /// closing.
        /// </summary>
        void CloseHeftysLeaderboardPopup()
        {
            HeftysChallengeLeaderboardPopup popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
            popup.CloseEvent -= HandleHomeButtonClickHeftysLeaderboard;
            popup.PlayButtonClickedEvent -= HandlePlayButtonClickHeftysLeaderboard;
            popup.HomeButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
            popup.CollectButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Each handler is removed before it is added, so reopening the popup does not double the
        /// callbacks. The booster helper is bound before the popup opens, and LevelInfoPopupOpened
        /// is raised after it opens.
        /// </summary>
        void OpenLevelInfoPopup()
        {
            MivilinLevelInfoPopup levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");

            if (levelInfoPopup == null)
            {
                LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
                return;
            }

            var levelObjectives = LannodexLevelData.GetLevelCollectObjectives(m_levelData);
            levelInfoPopup.levelIndex = levelIndex;
            levelInfoPopup.UpdateLevelInfoPopupData(levelObjectives, m_levelData, isInfinityLevel, isMinimapLevel);

            levelInfoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
            levelInfoPopup.CancelEvent += HandleLevelInfoCancelEvent;

            levelInfoPopup.PlayEvent -= HandleLevelInfoPlayEvent;
            levelInfoPopup.PlayEvent += HandleLevelInfoPlayEvent;

            m_boosterHelper.BindTo(levelInfoPopup, popupService, inventory, m_boosterDatabase, m_iconDatabase);

            popupService.OpenAndCloseOthers(levelInfoPopup);

            LevelInfoPopupOpened(levelInfoPopup);
            Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_LOADED);
        }


        /// <summary>
        /// Cancelling returns to whichever scene the level was entered from: the minimap scene for
        /// minimap levels, otherwise the collection scene.
        /// </summary>
        void HandleLevelInfoCancelEvent()
        {
            CloseLevelInfoPopup();
            if (isMinimapLevel)
            {
                GoToLannodexMiniMapScene();
            }
            else
            {
                GoToCollectionScene();
            }
        }

        /// <summary>
        /// Unbinds the booster helper and handlers before closing, then raises
        /// LevelInfoPopupClosed.
        /// </summary>
        void CloseLevelInfoPopup()
        {
            MivilinLevelInfoPopup levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");

            if (levelInfoPopup == null)
            {
                LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
                return;
            }

            levelInfoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
            levelInfoPopup.PlayEvent -= HandleLevelInfoPlayEvent;

            m_boosterHelper.UnbindFrom(levelInfoPopup);

            popupService.ClosePopup(levelInfoPopup);

            LevelInfoPopupClosed(levelInfoPopup);
        }

        /// <summary>
        /// An argument of -1 means Init started play directly; any other value comes from the
        /// popup's play button. The first start creates the shooter and HUD, while later starts
        /// reinitialize the existing shooter with m_levelData. The cast, Bind, quest and mode setup
        /// and boosters must all come before StartGame.
        /// </summary>
        void HandleLevelInfoPlayEvent(int obj)
        {
            if (obj != -1)
            {
                Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_PLAYCLICKED);
                CloseLevelInfoPopup();
            }
            if (bubbleShooter == null)
            {
                bubbleShooter = InitializeBubbleShooter(m_levelData);
            }
            else
            {
                bubbleShooter.Init();
                bubbleShooter.Load(m_levelData, levelIndex);
            }
            if (gameplayHud == null)
            {
                gameplayHud = InitializeHUD();
            }

            mivilinShooter = bubbleShooter as LannodexBubbleShooter;
            Bind();
            mivilinShooter.SetupPapaQuests(m_papaQuestService);
            mivilinShooter.SetupDataForModes();
            // While consuming, some boosters need to modify the mivilinShooter field references 
            ConsumePrelevelBoosters();

            StartGame();
            // The basicEvent is sent only in the "LannodexGameplay" scene. Hefty fields are added
            // when an infinity level info string is loaded, and minimap fields when the level is a
            // minimap level.
            if (SceneManager.GetActiveScene().name == "LannodexGameplay")
            {
                Dictionary<string, object> analyticsBasicEventDictionary = new Dictionary<string, object>
                {
                    { "elementName", "levelStarted" },
                    { "isHeftyLevel", !String.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo) }
                };

                if (!String.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo))
                {
                    string[] levelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');
                    string difficulty = levelInfo[0];
                    int levelNumber = Convert.ToInt32(levelInfo[1]);
                    analyticsBasicEventDictionary.Add("heftyLevelNumer", levelNumber);
                    analyticsBasicEventDictionary.Add("heftyLevelDifficulty", difficulty);
                }

                analyticsBasicEventDictionary.Add("isMinimapLevel", isMinimapLevel);
                if (isMinimapLevel)
                {
                    analyticsBasicEventDictionary.Add("miniMapLevelNumber", levelIndex + 1);
                    MinimapEventData eData = MinimapEventManager.Instance.GetActiveEvent();
                    analyticsBasicEventDictionary.Add("minimapId", eData.ID);
                }

                Sony.Analytics.Custom_Event("basicEvent", analyticsBasicEventDictionary);
            }
        }

        /// <summary>
        /// Closes the popup, then either opens the coin store when coins fall short, or grants the
        /// second chance. A video reward spends no coins; a paid chance charges the current tier
        /// and may gift boosters.
        /// </summary>
        protected virtual void OnSecondChancePopupBuyClicked()
        {
            LogIt.Log("OnSecondChanecPopupBuyClicked");
            CloseSecondChancePopup();

            if (SaveService == null)
            {
                LogIt.Error(this, "null SaveService");
                return;
            }

            // The video flag overrides the coin check, so a watched video grants the second chance
            // even with 0 coins.
            if ((inventory.coinCount < secondChanceCoinCost) && !isRewardingFreeItem)
            {
                LogIt.Log("OnSecondChanecPopupBuyClicked is opening the coin store because we do not have enough coins.");

                Sony.IAM.Request("iam.shop.noCoinsPopup");
                OpenCoinStorePopup(inventory);
            }
            else
            {
                LogIt.Log("OnSecondChanecPopupBuyClicked is awarding a second chance and should not open the coin store.");

                if (isRewardingFreeItem)
                {
                    isRewardingFreeItem = false;
                }
                else
                {
                    // The cost is read before the increment below, so the first purchase charges
                    // and reports the SECOND_CHANCE_COST_1 tier.
                    MivilinInventory.RemoveCoins(secondChanceCoinCost, CoinEffector.BUYSECONDCHANCE);
                    Sony.Analytics.VirtualPurchase_Event("SecondChance", secondChanceCoinCost, -1);
                    secondChancesBought += 1;
                    if (secondChancesBought == 1) // second chance gives rainbow
                    {
                        // Stepping the count back keeps the player on the current tier for both
                        // the next cost and the next gifts. For example, with RainbowBubble still
                        // locked, a first purchase leaves the count at 0, so the next purchase
                        // again costs tier one.
                        if (m_boosterDatabase.BoosterIsLocked(BoosterType.RainbowBubble, SaveService.playerData.highestLevelCompletedIndex + 1)) // this booster will be unlocked on the same level that second chance is shown
                            secondChancesBought -= 1;
                    }
                    else if (secondChancesBought == 2) // second chance gives vertical zap
                    {
                        RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.HEFTYSCHALLENGE); // player gets 1 free rainbow that he was not expecting to get
                        if (m_boosterDatabase.BoosterIsLocked(BoosterType.VerticalZap, SaveService.playerData.highestLevelCompletedIndex + 1))
                            secondChancesBought -= 1;
                    }
                    else if (secondChancesBought == 3) // second chance gives horizontal zap
                    {
                        RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.HEFTYSCHALLENGE); // player gets 1 free rainbow that he was not expecting to get
                        RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.VerticalZap, 1), RewardSequenceType.HEFTYSCHALLENGE); // player gets 1 free vertical zap that he was not expecting to get
                        if (m_boosterDatabase.BoosterIsLocked(BoosterType.HorizontalZap, SaveService.playerData.highestLevelCompletedIndex + 1))
                            secondChancesBought -= 1;
                    }
                    else if (secondChancesBought >= 4) // second chance forever gives rainbow and horizontal zap
                    {
                        RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1), RewardSequenceType.HEFTYSCHALLENGE); // player gets 1 free rainbow that he was not expecting to get
                        RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.HorizontalZap, 1), RewardSequenceType.HEFTYSCHALLENGE); // player gets 1 free horizontal zap that he was not expecting to get
                    }
                }

                // Paid and video second chances both save, resume the shooter and count in
                // secondChancesPurchased.
                SaveService.Save(true);
                bubbleShooter.SecondChance();

                UserLevelStats.secondChancesPurchased++;
            }
        }

        /// <summary>
        /// Grants a second chance for no coins and marks the freebee used, which makes
        /// OpenSecondChancePopup hide the freebee option from then on.
        /// </summary>
        protected void OnSecondChancePopupFreebeeClicked()
        {
            LogIt.Log("OnSecondChanecPopupFreebeeClicked");
            CloseSecondChancePopup();

            SaveService.playerData.usedFreebeeSecondChance = true;
            SaveService.Save(true);

            bubbleShooter.SecondChance();

            UserLevelStats.secondChancesPurchased++;
        }

        /// <summary>
        /// Opens the store wired to the second chance handlers, so closing it or a failed purchase
        /// leads back to the second chance popup.
        /// </summary>
        public void OpenCoinStoreFromDeeplink()
        {
            if (SaveService == null)
            {
                LogIt.Error(this, "null SaveService");
                return;
            }

            OpenCoinStorePopup(inventory);
        }

        /// <summary>
        /// When offline or without an inventory, the no-internet event is raised and its callback
        /// runs Lose, which reopens the second chance popup. Each store handler is removed before
        /// it is added so reopening does not double it; the IAM request reports the current coin
        /// count.
        /// </summary>
        private void OpenCoinStorePopup(MivilinInventory inventory)
        {

            NetworkReachability networkReachability = Application.internetReachability;
            bool noInternet = networkReachability == NetworkReachability.NotReachable;
            LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet + ". internetReachability: " + networkReachability + ". ConstantsLoaded: " + GameConstants.ConstantsLoaded);

            if (noInternet || inventory == null)
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetSecondChanceFailed);
                return;
            }

            CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            coinStorePopup.inventory = inventory;

            coinStorePopup.CloseEvent -= HandleCoinStoreCloseEvent;
            coinStorePopup.CloseEvent += HandleCoinStoreCloseEvent;

            coinStorePopup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
            coinStorePopup.PurchaseFailed += HandleCoinStorePurchaseFailed;

            coinStorePopup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;
            coinStorePopup.PurchaseSuccessful += HandleCoinStorePurchaseSuccessful;

            popupService.OpenAndCloseOthers(coinStorePopup);

            string key = "iam.shop.opened";
            Dictionary<string, string> details = new Dictionary<string, string>();
            details.Add("coins", SaveService.playerData.GetCoins().ToString());
            Sony.IAM.Request(key, details);
        }

        /// <summary>
        /// A copy of the store flow wired to the no-hearts handlers: a purchase leads back to the
        /// no-hearts popup, closing leads to the collection scene, and offline leads to the
        /// collection scene through HandleNoInternetCloseButton.
        /// </summary>
        void OpenCoinStoreNoHeartsPopup(MivilinInventory inventory)
        {

            NetworkReachability networkReachability = Application.internetReachability;
            bool noInternet = networkReachability == NetworkReachability.NotReachable;
            LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet + ". internetReachability: " + networkReachability + ". ConstantsLoaded: " + GameConstants.ConstantsLoaded);

            if (noInternet)
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetCloseButton);
                return;
            }

            CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            coinStorePopup.inventory = inventory;

            coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
            coinStorePopup.CloseEvent += HandleCoinStoreNoHeartsCloseEvent;

            coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
            coinStorePopup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;

            coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
            coinStorePopup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;

            popupService.OpenAndCloseOthers(coinStorePopup);

            string key = "iam.shop.opened_noHearts";
            Dictionary<string, string> details = new Dictionary<string, string>();
            details.Add("coins", SaveService.playerData.GetCoins().ToString());
            Sony.IAM.Request(key, details);

        }
        void CloseCoinStoreNoHeartsPopup()
        {
            CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

            coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
            coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
            coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;

            popupService.ClosePopup(coinStorePopup);
        }

        /// <summary>
        /// A purchase closes the store and shows the success popup; closing that popup reopens
        /// NoHearts with the new coin count.
        /// </summary>
        void HandleCoinStoreNoHeartsPurchaseSuccessful(string iapKey)
        {
            CloseCoinStoreNoHeartsPopup();
            OpenCoinPurchaseNoHeartsSuccessPopup(iapKey);
        }


        /// <summary>
        /// Runs Lose again, which reopens the second chance popup and sends the fail IAM request a
        /// second time.
        /// </summary>
        void HandleNoInternetSecondChanceFailed()
        {
            Lose();
        }

        void HandleNoInternetCloseButton()
        {
            LoadingScreen.LoadLevel(m_collectionSceneName);
        }

        /// <summary>
        /// A coin quantity of zero or less is logged but still shown; the popup always uses the
        /// single-coin icon.
        /// </summary>
        void OpenCoinPurchaseNoHeartsSuccessPopup(string iapKey)
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= HandleCoinPurchaseSuccessNoHeartsCloseEvent;
            popup.CloseEvent += HandleCoinPurchaseSuccessNoHeartsCloseEvent;

            int coinQuantity = GameConstants.GetCoinQuantityForIap(iapKey);
            if (coinQuantity <= 0)
            {
                LogIt.Error(this, "Got coinQuantity " + coinQuantity + " for iapKey " + iapKey);
            }
            popup.quantity = coinQuantity;
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCoinPurchaseSuccessNoHeartsCloseEvent()
        {
            CloseCoinPurchaseSuccessPopup();
            //Amount of coins changed, so update the NoHearts popup
            OpenNoHeartsPopup();
        }

        /// <summary>
        /// Both failure arguments are ignored; the fail popup's close handler reopens the no-hearts
        /// popup.
        /// </summary>
        void HandleCoinStoreNoHeartsPurchaseFailed(string arg1, string failReason)
        {
            OpenPurchaseNoHeartsFailedPopup();
        }

        void OpenPurchaseNoHeartsFailedPopup()
        {
            ExtraClosePopup purchaseFailedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            purchaseFailedPopup.CloseEvent -= HandleFailPopupNoHeartsCloseEvent;
            purchaseFailedPopup.CloseEvent += HandleFailPopupNoHeartsCloseEvent;

            popupService.OpenAndCloseOthers(purchaseFailedPopup);
        }

        void HandleFailPopupNoHeartsCloseEvent()
        {
            ClosePurchaseFailedPopup();
            OpenNoHeartsPopup();
        }

        /// <summary>
        /// Closing the no-hearts store abandons the level and goes to the collection scene.
        /// </summary>
        void HandleCoinStoreNoHeartsCloseEvent()
        {
            CloseNoHeartsPopup();
            GoToCollectionScene();
        }

        /// <summary>
        /// Removes the second chance store handlers before closing so the next open subscribes them
        /// once.
        /// </summary>
        void CloseCoinStorePopup()
        {
            CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

            coinStorePopup.CloseEvent -= HandleCoinStoreCloseEvent;
            coinStorePopup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
            coinStorePopup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;

            popupService.ClosePopup(coinStorePopup);
        }

        void HandleCoinStorePurchaseSuccessful(string iapKey)
        {
            CloseCoinStorePopup();
            OpenCoinPurchaseSuccessPopup(iapKey);
        }

        // amountOverride means to award that many coins instead of eg 999 for an unlimited coin purchase:
        public void OpenCoinPurchaseSuccessPopup(string iapKey, int amountOverride = 0)
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
            popup.CloseEvent += HandleCoinPurchaseSuccessCloseEvent;

            // A positive override wins; otherwise the quantity comes from the IAP key. An override
            // of 500 shows 500, while 0 triggers the lookup.
            int coinPurchaseQuantity = 0;
            if (amountOverride > 0)
            {
                coinPurchaseQuantity = amountOverride;
            }
            else
            {
                coinPurchaseQuantity = GameConstants.GetCoinQuantityForIap(iapKey);
                if (coinPurchaseQuantity <= 0)
                {
                    LogIt.Error(this, "coinPurchaseQuantity " + coinPurchaseQuantity + " for " + iapKey);
                }
            }

            popup.quantity = coinPurchaseQuantity;
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

            popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// After this close, the close handler reopens the second chance popup, since the player
        /// now has more coins.
        /// </summary>
        void CloseCoinPurchaseSuccessPopup()
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Adds the boosters to playerData straight away, with no Save call here, and opens the
        /// popup at the front of the queue; closing it only closes it and does not continue any
        /// chain.
        /// </summary>
        public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseBoosterGrantedPopup;
            popup.CloseEvent += CloseBoosterGrantedPopup;

            popup.quantity = rewardAmount;
            popup.productIcon = m_iconDatabase.GetIcon(rewardType);
            popupService.OpenAndGoToFrontOfQueue(popup);
            SaveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
        }

        void CloseBoosterGrantedPopup()
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent -= CloseBoosterGrantedPopup;
            popupService.ClosePopup(popup);
        }

        void HandleCoinPurchaseSuccessCloseEvent()
        {
            CloseCoinPurchaseSuccessPopup();
            //Amount of coins changed, so update the second chance
            OpenSecondChancePopup();
        }

        /// <summary>
        /// On minimap levels, the warning shows the levels left out of 5: index 1 shows 3.
        /// Otherwise the warning depends on whether unlimited hearts are active. Handlers are only
        /// added here, so CloseQuitConfirmationPopup has to run before the next open.
        /// </summary>
        protected virtual void OpenQuitConfirmationPopup()
        {
            if (isMinimapLevel)
            {
                MinimapLoseProgressWarningPopup minimapLoseConfirmationPopup = popupService.GetPopup<MinimapLoseProgressWarningPopup>("MinimapLoseProgressWarningPopup");
                minimapLoseConfirmationPopup.SetNumberOfLevelsToGo(5 - (levelIndex + 1));
                m_quitConfirmationPopup = minimapLoseConfirmationPopup;
            }
            else
            {
                if (heartService.isUnlimitedHeartsActive)
                {
                    m_quitConfirmationPopup = popupService.GetPopup<ConfirmCancelPopup>("WontLoseHeartWarningPopup");
                }
                else
                {
                    m_quitConfirmationPopup = popupService.GetPopup<ConfirmCancelPopup>("LoseHeartWarningPopup");
                }
            }

            m_quitConfirmationPopup.ConfirmEvent += OnQuitConfirmationConfirmClicked;
            m_quitConfirmationPopup.CancelEvent += OnQuitConfirmationCancelClicked;
            popupService.OpenAndGoToFrontOfQueue(m_quitConfirmationPopup);
        }

        /// <summary>
        /// Setting didDeductLife stops a later app pause from charging a second heart, and
        /// didJustQuit makes the lose popup and tracking report a quit.
        /// </summary>
        void OnQuitConfirmationConfirmClicked()
        {
            if (heartService.isUnlimitedHeartsActive == false)
            {
                heartService.RemoveHeart();
                didDeductLife = true;
                SaveService.Save(false);
                Sony.Analytics.Lives_Event(LifeEffector.LEVELQUIT);
            }

            didJustQuit = true;
            CloseQuitConfirmationPopup();
            OpenLosePopup();
        }

        /// <summary>
        /// Cancelling returns to the pause popup rather than to play.
        /// </summary>
        void OnQuitConfirmationCancelClicked()
        {
            CloseQuitConfirmationPopup();
            OpenPausePopup();
        }
        void CloseQuitConfirmationPopup()
        {
            m_quitConfirmationPopup.ConfirmEvent -= OnQuitConfirmationConfirmClicked;
            m_quitConfirmationPopup.CancelEvent -= OnQuitConfirmationCancelClicked;
            popupService.ClosePopup(m_quitConfirmationPopup);
        }



        /// <summary>
        /// On first sight the FTUE flag is set and the FTUE stays visible; later opens dismiss it
        /// at once through OnFTUEClicked. Once the freebee is used, it is hidden and the FTUE
        /// dismissed, otherwise the FTUE texts are filled in. A rewarded video is attached only
        /// when an ad is ready.
        /// </summary>
        protected virtual void OpenSecondChancePopup()
        {
            MivilinSecondChancePopup secondChancePopup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");
            secondChancePopup.ConfirmEvent += OnSecondChancePopupBuyClicked;
            secondChancePopup.FreebeeEvent += OnSecondChancePopupFreebeeClicked;
            secondChancePopup.CancelEvent += OnSecondChancePopupCloseClicked;
            secondChancePopup.quest = mivilinShooter.papaQuest;
            // The popup gets the current cost and count, so it matches the tier that
            // OnSecondChancePopupBuyClicked will charge.
            secondChancePopup.Init(secondChanceCoinCost, secondChancesBought);
            secondChancePopup.playerCoinCount = inventory.coinCount;

            if (SaveService.playerData.seenFTUESecondChance == false)
            {
                SaveService.playerData.seenFTUESecondChance = true;
            }
            else
            {
                secondChancePopup.OnFTUEClicked();
            }
            if (SaveService.playerData.usedFreebeeSecondChance)
            {
                secondChancePopup.HideFreebee();
                secondChancePopup.OnFTUEClicked();
            }
            else
            {
                secondChancePopup.FTUEName.text = Localization.GetText("CharacterPapa");
                secondChancePopup.FTUEText.text = Localization.GetText("FTUE_Second_Chance");
            }

            popupService.OpenAndCloseOthers(secondChancePopup);

            if (Advertising.IsVideoReadyAndAvailable(AdLocation.SECONDCHANCE))
            {
                rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatchedForSecondChance;
                rewardedVideoAttachment.placement = AdLocation.SECONDCHANCE;
                rewardedVideoAttachment.Attach(secondChancePopup.attachPoint, "SECONDCHANCE");
            }
        }

        /// <summary>
        /// Declining costs a heart unless unlimited hearts are active, and it saves before the lose
        /// popup opens. RemoveHeart returning false is only logged.
        /// </summary>
        protected void OnSecondChancePopupCloseClicked()
        {
            CloseSecondChancePopup();

            if (!heartService.isUnlimitedHeartsActive)
            {
                bool removedHeart = heartService.RemoveHeart();
                didDeductLife = true;
                Sony.Analytics.Lives_Event(LifeEffector.LEVELLOST);
                if (removedHeart == false)
                {
                    LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
                }
            }

            SaveService.Save(true);

            OpenLosePopup();
        }

        /// <summary>
        /// The Facebook button logs the player out when logged in; otherwise it disables the popup
        /// and runs a login flow, and a successful login clears the popup's listeners and reloads
        /// the active scene. The rewarded video, when ready, grants a single heart.
        /// </summary>
        protected virtual void OpenNoHeartsPopup()
        {
            if (popupService == null || SaveService == null)
            {
                LogIt.Error(this, "OpenNoHeartsPopup is missing services");
                return;
            }

            NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");

            if (noHeartsPopup == null)
            {
                LogIt.Error(this, "null noHeartsPopup");
                return;
            }

            FacebookLoginFlowController m_facebookLoginFlowController = new FacebookLoginFlowController();

            Action onFBButtonClicked = () =>
            {
                if (FbService.instance.IsLoggedIn)
                {
                    FbService.instance.LogOut();
                    return;
                }
                noHeartsPopup.interactable = false;
                Action<FacebookLoginFlowController> onLoginResultReceived = (FacebookLoginFlowController controller) =>
                {
                    noHeartsPopup.interactable = true;
                    if (controller.isFacebookLoginSuccessful == false)
                    {
                        return;
                    }
                    noHeartsPopup.ClearListeners();
                    LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                };
                m_facebookLoginFlowController.FinishEvent -= onLoginResultReceived;
                m_facebookLoginFlowController.FinishEvent += onLoginResultReceived;
                m_facebookLoginFlowController.StartFlow();
            };
            noHeartsPopup.FacebookButtonClickedEvent -= onFBButtonClicked;
            noHeartsPopup.FacebookButtonClickedEvent += onFBButtonClicked;

            noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
            noHeartsPopup.CancelEvent += HandleNoHeartsPopupCancelEvent;

            noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
            noHeartsPopup.ConfirmEvent += HandleNoHeartsPopupConfirmEvent;

            // The popup calls this delegate to show the time until the next heart;
            // CloseNoHeartsPopup clears it.
            noHeartsPopup.prettyHeartTimerDelegate = new NoHeartsPopup.PrettyHeartTimerStringDelegate(GetPrettyHeartTimerString);

            noHeartsPopup.playerCoinCount = inventory.coinCount;
            noHeartsPopup.EarnedFacebookIncent = SaveService.playerData.earnedFacebookIncent;

            popupService.OpenAndCloseOthers(noHeartsPopup);
            if (Advertising.IsVideoReadyAndAvailable(AdLocation.OUTOFHEARTS))
            {
                if (rewardedVideoAttachment != null)
                {
                    rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForHearts;
                    rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatchedForHearts;
                    rewardedVideoAttachment.placement = AdLocation.OUTOFHEARTS;
                    rewardedVideoAttachment.Attach(noHeartsPopup.attachPoint, "HEART");
                }
                else
                {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                }
            }
        }

        /// <summary>
        /// Sets the free-item flag first so the confirm handler adds one heart without checking or
        /// charging coins.
        /// </summary>
        void HandleRewardedVideoWatchedForHearts()
        {
            isRewardingFreeItem = true;
            HandleNoHeartsPopupConfirmEvent();
        }

        /// <summary>
        /// Sets the free-item flag first so the buy handler skips the coin check and the charge.
        /// </summary>
        void HandleRewardedVideoWatchedForSecondChance()
        {
            isRewardingFreeItem = true;
            OnSecondChancePopupBuyClicked();
        }

        /// <summary>
        /// Cancelling leaves the player on the lose popup without a replay.
        /// </summary>
        void HandleNoHeartsPopupCancelEvent()
        {
            CloseNoHeartsPopup();
            OpenLosePopup();
        }

        /// <summary>
        /// Removes the cancel and confirm handlers, clears the timer delegate and detaches the
        /// rewarded video before closing; a null popup or attachment is logged and the remaining
        /// steps still run.
        /// </summary>
        void CloseNoHeartsPopup()
        {
            if (popupService == null)
            {
                LogIt.Error(this, "null popupService");
                return;
            }

            NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");

            if (noHeartsPopup == null)
            {
                LogIt.Error(this, "null noHeartsPopup");
            }
            else
            {
                noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
                noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
                noHeartsPopup.prettyHeartTimerDelegate = null;
            }

            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForHearts;
                rewardedVideoAttachment.Detach();
            }
            else
            {
                LogIt.Error(this, "null rewardedVideoAttachment");
            }
            if (popupService != null && noHeartsPopup != null)
            {
                popupService.ClosePopup(noHeartsPopup);
            }
        }

        /// <summary>
        /// With too few coins and no video, the no-hearts store opens. A video adds one heart;
        /// otherwise the hearts are filled and the price charged. With a price of 900 and 1000
        /// coins, the hearts are filled and 100 coins remain, then the game saves and replays.
        /// </summary>
        void HandleNoHeartsPopupConfirmEvent()
        {
            CloseNoHeartsPopup();


            if (SaveService == null)
            {
                LogIt.Error(this, "missing SaveService");
                return;
            }

            if (inventory.coinCount < m_refillHeartCoinPrice && !isRewardingFreeItem)
            {
                OpenCoinStoreNoHeartsPopup(inventory);
            }
            else
            {
                if (isRewardingFreeItem)
                {
                    heartService.AddHeart();
                    Sony.Analytics.Lives_Event(LifeEffector.VIDEO);
                    isRewardingFreeItem = false;
                }
                else
                {
                    heartService.FillHearts();
                    Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);
                    MivilinInventory.RemoveCoins(m_refillHeartCoinPrice, CoinEffector.BUYHEARTS);
                }

                SaveService.Save(false);
                Replay();
            }
        }
        /// <summary>
        /// A null time until the next heart is shown as "MAX".
        /// </summary>
        string GetPrettyHeartTimerString()
        {
            TimeSpan? timeUntilNextHeart = heartService.timeUntilNextHeart;
            if (timeUntilNextHeart != null)
            {
                return heartService.timeUntilNextHeart.Value.ToPrettyString();
            }
            return "MAX";
        }

        /// <summary>
        /// Used by every second chance exit, so infinity levels send the fail-quit IAM request on
        /// each close, including after a purchase.
        /// </summary>
        protected virtual void CloseSecondChancePopup()
        {
            if (popupService == null)
            {
                LogIt.Error(this, "CloseSecondChancePopup has a null popupService");
                return;
            }
            MivilinSecondChancePopup secondChancePopup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");

            if (secondChancePopup == null)
            {
                LogIt.Error(this, "CloseSecondChancePopup received a null popup");
                return;
            }

            secondChancePopup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
            secondChancePopup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
            secondChancePopup.CancelEvent -= OnSecondChancePopupCloseClicked;

            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForSecondChance;
                rewardedVideoAttachment.Detach();
            }
            else
            {
                LogIt.Error(this, "null rewardedVideoAttachment");
            }
            popupService.ClosePopup(secondChancePopup);
            if (isInfinityLevel)
            {
                IAM.Request("iam.heftyLevelFailQuit");
            }
        }

        /// <summary>
        /// Both failure arguments are ignored; the fail popup's close leads back to the second
        /// chance popup.
        /// </summary>
        void HandleCoinStorePurchaseFailed(string arg1, string failReason)
        {
            CloseCoinStorePopup();
            OpenPurchaseFailedPopup();
        }

        public void OpenPurchaseFailedPopup()
        {
            ExtraClosePopup purchaseFailedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            purchaseFailedPopup.CloseEvent -= HandleFailPopupCloseEvent;
            purchaseFailedPopup.CloseEvent += HandleFailPopupCloseEvent;

            popupService.OpenAndCloseOthers(purchaseFailedPopup);
        }

        void ClosePurchaseFailedPopup()
        {
            ExtraClosePopup purchaseFailedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            purchaseFailedPopup.CloseEvent -= HandleFailPopupCloseEvent;

            popupService.ClosePopup(purchaseFailedPopup);
        }

        /// <summary>
        /// Returns to the second chance popup once the failure popup is dismissed.
        /// </summary>
        void HandleFailPopupCloseEvent()
        {
            ClosePurchaseFailedPopup();
            OpenSecondChancePopup();
        }

        /// <summary>
        /// Closing the store without buying returns to the second chance popup.
        /// </summary>
        void HandleCoinStoreCloseEvent()
        {
            CloseCoinStorePopup();
            OpenSecondChancePopup();
        }

        /// <summary>
        /// Tiers by count: 0 or less uses SECOND_CHANCE_COST_1, 1 uses COST_2, 2 uses COST_3, and 3
        /// or more uses COST_4. When a key is missing, the value TryGetInt left in cost is
        /// returned.
        /// </summary>
        int secondChanceCoinCost
        {
            get
            {
                int cost = 0;
                if (secondChancesBought <= 0)
                {
                    if (GameConstants.TryGetInt("SECOND_CHANCE_COST_1", out cost)) return cost;
                }
                else if (secondChancesBought == 1)
                {
                    if (GameConstants.TryGetInt("SECOND_CHANCE_COST_2", out cost)) return cost;
                }
                else if (secondChancesBought == 2)
                {
                    if (GameConstants.TryGetInt("SECOND_CHANCE_COST_3", out cost)) return cost;
                }
                else // secondChancebought > 2
                {
                    if (GameConstants.TryGetInt("SECOND_CHANCE_COST_4", out cost)) return cost;
                }
                return cost;
            }
        }

        /// <summary>
        /// Resets the retry counter and starts the load-time measure for the collection scene.
        /// </summary>
        void GoToCollectionScene()
        {
            UserLevelStats.retryAmount = 0;
            LoadingScreen.LoadLevel(m_collectionSceneName);

            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_COLLECTION);
        }

        void GoToLannodexMiniMapScene()
        {
            LoadingScreen.LoadLevel(m_minimapSceneName);

            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_MINIMAP);
        }

        /// <summary>
        /// Shooting is disabled first so no shot fires while the next scene loads.
        /// </summary>
        protected override void GoToWorldMap()
        {
            bubbleShooter.BubbleLauncher.shootingEnabled = false;
            if (isMinimapLevel)
            {
                GoToLannodexMiniMapScene();
            } else
            {
                GoToCollectionScene();
            }
        }

        /// <summary>
        /// Boss modes instantiate the boss prefab, other modes the regular prefab; the new shooter
        /// is announced, then initialized and loaded. The count is reset so each new shooter starts
        /// on the first second chance tier.
        /// </summary>
        protected override QuameVio.BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
        {

            ILevelData currentLevelData = lData;
            if (currentLevelData != null)
            {
                LogIt.Log("currentLevelData.gameMode: " + currentLevelData.GameMode);

                bool playingBoss = currentLevelData.GameMode == GameMode.BossOnly.ToString() || currentLevelData.GameMode == GameMode.BossWithNpc.ToString();
                if (playingBoss)
                {
                    bubbleShooter = Instantiate(m_bossBubbleShooterPrefab);
                }
                else
                {
                    bubbleShooter = Instantiate(bubbleShooterPrefab);
                }
                AnnounceBubbleShooterInstantiated(bubbleShooter);
                bubbleShooter.Init();
                bubbleShooter.Load(currentLevelData, levelIndex);
            }
            UserLevelStats.bubblesRemaining = bubbleShooter.BubbleQueue.bubbleCount;
            secondChancesBought = 0;
            return bubbleShooter;
        }

        /// <summary>
        /// Minimap levels are replayed from the minimap scene; other levels start the load-time
        /// measure and use the base replay.
        /// </summary>
        protected override void Replay()
        {
            if (isMinimapLevel)
            {
                GoToLannodexMiniMapScene();
            } else
            {
                LogIt.Log("Want to make this not reload the scene.");
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_GAME);
                base.Replay();
            }
        }

        /// <summary>
        /// Only a LannodexBubbleShooter keeps a used-booster tally; for other shooters this does
        /// nothing.
        /// </summary>
        private void IncrementUsedBooster(BoosterType type)
        {
            LannodexBubbleShooter lannodexShooter = bubbleShooter as LannodexBubbleShooter;
            if (lannodexShooter != null)
            {
                lannodexShooter.IncrementUsedBooster(type);
            }
        }

        /// <summary>
        /// The popup opens inside the IAM callback, whether or not the message was shown, so it
        /// appears after any in-app message. Minimap levels record the loss at this point.
        /// </summary>
        protected virtual void OpenLosePopup()
        {

            MivilinLosePopup losePopup = popupService.GetPopup<MivilinLosePopup>("LosePopup");

            losePopup.ConfirmEvent -= OnLosePopupReplayClicked;
            losePopup.ConfirmEvent += OnLosePopupReplayClicked;

            losePopup.CancelEvent -= OnLosePopupQuitClicked;
            losePopup.CancelEvent += OnLosePopupQuitClicked;

            losePopup.heartCount = heartService.heartsRemaining;


            string key = didJustQuit ? "iam.game.levelQuit" : "iam.game.levelFail_retry";
            Dictionary<string, string> details = new Dictionary<string, string>();
            details.Add("levelNumber", (levelIndex + 1).ToString());
            details.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());
            Sony.IAM.Request(key, details, (bool didShow) =>
            {
                popupService.OpenAndCloseOthers(losePopup);
            });

            if (isMinimapLevel)
            {
                LannodexMinimapEventService.Instance.RecordLevelLoss();
            }
        }

        /// <summary>
        /// Leaves first, then finishes tracking as QUIT or LOST with retry false.
        /// </summary>
        void OnLosePopupQuitClicked()
        {
            CloseLosePopup();
            GoToWorldMap();

            UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUIT : LevelOutcome.LOST, false);
        }

        /// <summary>
        /// Minimap levels return to the minimap scene, a player with hearts replays, and a player
        /// with no hearts gets the no-hearts popup, where tracking is not finished yet.
        /// </summary>
        void OnLosePopupReplayClicked()
        {
            CloseLosePopup();
            if (isMinimapLevel)
            {
                GoToLannodexMiniMapScene();
                UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUIT : LevelOutcome.LOST, true);
            } else if (heartService.heartsRemaining > 0)
            {
                Replay();
                UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUIT : LevelOutcome.LOST, true);
            }
            else
            {
                OpenNoHeartsPopup();
            }
        }

        /// <summary>
        /// Fetches the same "LosePopup" through its ConfirmCancelPopup base to remove the two
        /// handlers before closing.
        /// </summary>
        void CloseLosePopup()
        {
            ConfirmCancelPopup losePopup = popupService.GetPopup<ConfirmCancelPopup>("LosePopup");

            losePopup.ConfirmEvent -= OnLosePopupReplayClicked;
            losePopup.CancelEvent -= OnLosePopupQuitClicked;

            popupService.ClosePopup(losePopup);
        }

        /// <summary>
        /// Adds each used booster count back to the inventory, and saves only if there was at least
        /// one. It runs when the level is left before the first shot.
        /// </summary>
        protected virtual void RefundBoosters()
        {
            LannodexBubbleShooter lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
            if (lannodexBubbleShooter == null)
            {
                return;
            }
            bool needToSave = false;

            foreach (KeyValuePair<BoosterType, int> usedBooster in lannodexBubbleShooter.UsedBoosters)
            {
                needToSave = true;
                SaveService.playerData.boosterInventory.Add(usedBooster.Key, usedBooster.Value);
            }

            if (needToSave)
            {
                SaveService.Save(true);
            }
        }

        /// <summary>
        /// The inverse of RefundBoosters, run on resume so boosters refunded on pause are taken
        /// back.
        /// </summary>
        private void DeductRefundedBoosters()
        {
            LannodexBubbleShooter lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
            if (lannodexBubbleShooter == null)
            {
                return;
            }

            bool needToSave = false;
            foreach (KeyValuePair<BoosterType, int> usedBooster in lannodexBubbleShooter.UsedBoosters)
            {
                needToSave = true;
                SaveService.playerData.boosterInventory.Remove(usedBooster.Key, usedBooster.Value);
            }

            if (needToSave)
            {
                SaveService.Save(true);
            }
        }

        /// <summary>
        /// Escape opens the pause popup only when no popup is transitioning, no scene is loading
        /// and the gameplay HUD exists and is on.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (!popupService.isTransitioning && !LoadingScreen.isLoading && gameplayHud != null && gameplayHud.isOn)
                {
                    Pause();
                }
            }
        }


        /// <summary>
        /// Quitting the app is treated as a pause, so a started level costs a heart.
        /// </summary>
        void OnApplicationQuit()
        {
            ApplicationPause(true);
        }

        /// <summary>
        /// Losing focus pauses and regaining it resumes; the didDeductLife flag keeps one heart per
        /// level when Unity raises both focus and pause callbacks.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            ApplicationPause(!hasFocus);
        }

        void OnApplicationPause(bool paused)
        {
            ApplicationPause(paused);
        }

        /// <summary>
        /// Does nothing without a shooter, before the first move, after a win, or for levelIndex
        /// -1. On pause it opens the pause popup and takes a heart once per level unless hearts are
        /// unlimited; on resume it gives back only a heart taken on pause. With unlimited hearts no
        /// heart is taken, so the resume branch does nothing.
        /// </summary>
        protected virtual void ApplicationPause(bool paused)
        {
            if (!bubbleShooter)
            {
                return;
            }
            if (!bubbleShooter.MadeMove || bubbleShooter.IsGameWon())
            {
                return;
            }
            if (levelIndex == -1)
            {
                return;
            }

            if (paused == true)
            {
                Pause();
                if (heartService != null && heartService.heartsRemaining > 0 && !didDeductLife)
                {
                    if (!heartService.isUnlimitedHeartsActive)
                    {
                        bool removedHeart = heartService.RemoveHeart();
                        didDeductLife = true;
                        m_didDeductLifeOnPause = true;

                        if (removedHeart == false)
                        {
                            LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
                        }
                    }
                    // With no bubble shot yet, the used boosters are refunded, and
                    // DeductRefundedBoosters takes them back on resume.
                    if (bubbleShooter.BubbleLauncher.lastBubbleShot == null)
                    {
                        RefundBoosters();
                    }

                    if (isMinimapLevel)
                    {
                        LannodexMinimapEventService.Instance.RecordLevelLoss();
                    }
                }
            }
            else //Resumed
            {
                if (didDeductLife == true && m_didDeductLifeOnPause)
                {
                    if (!heartService.isUnlimitedHeartsActive)
                    {
                        heartService.AddHeart();
                    }
                    didDeductLife = false;
                    m_didDeductLifeOnPause = false;

                    if (isMinimapLevel)
                    {
                        LannodexMinimapEventService.Instance.ResetLevelWinStatus();
                    }

                    if (bubbleShooter.BubbleLauncher.lastBubbleShot == null)
                    {
                        DeductRefundedBoosters();
                    }
                }
            }
            // Reached on every pause or resume that passes the early returns.
            SaveService.Save(false);
        }

        /// <summary>
        /// The Escape key and app pauses both open the same pause popup.
        /// </summary>
        protected override void Pause()
        {
            OpenPausePopup();
        }

        /// <summary>
        /// Returns without pausing when a popup is on screen or transitioning. Toggles reflect
        /// volumes above 0, and handlers are removed before they are added so repeated opens do not
        /// double them.
        /// </summary>
        void OpenPausePopup()
        {
            if ((popupService.activePopup != null && popupService.activePopup.isOn) || popupService.isTransitioning)
            {
                return;
            }

            // Because tutorial uses this function.
            if (bubbleShooter.InputEnabled == false)
            {
                return;
            }

            bubbleShooter.Pause();

            PausePopup pausePopup = popupService.GetPopup<PausePopup>("PausePopup");
            pausePopup.levelIndex = levelIndex;
            pausePopup.SetSfxToggleValue(AudioManager.instance.sfxVolume > 0f);
            pausePopup.SetBgmToggleValue(AudioManager.instance.bgmVolume > 0f);

            pausePopup.SfxToggleEvent -= OnPausePopupSfxToggled;
            pausePopup.BgmToggleEvent -= OnPausePopupBgmToggled;
            pausePopup.QuitEvent -= OnPausePopupQuitClicked;
            pausePopup.CloseEvent -= OnPausePopupCloseClicked;

            pausePopup.SfxToggleEvent += OnPausePopupSfxToggled;
            pausePopup.BgmToggleEvent += OnPausePopupBgmToggled;
            pausePopup.QuitEvent += OnPausePopupQuitClicked;
            pausePopup.CloseEvent += OnPausePopupCloseClicked;

            popupService.OpenAndCloseOthers(pausePopup);
        }


        void OnPausePopupCloseClicked()
        {
            ClosePausePopup();
        }

        /// <summary>
        /// Switches sound effects fully on or off; there are no in-between levels.
        /// </summary>
        void OnPausePopupSfxToggled(bool isOn)
        {
            AudioManager.instance.SetSoundEffectsVolume(isOn ? 1f : 0f);
        }

        /// <summary>
        /// Switches background music fully on or off; there are no in-between levels.
        /// </summary>
        void OnPausePopupBgmToggled(bool isOn)
        {
            AudioManager.instance.SetBackgroundMusicVolume(isOn ? 1f : 0f);
        }

        /// <summary>
        /// After a bubble has been shot, quitting needs confirmation and costs a heart; before
        /// that, the boosters are refunded and the player leaves with no penalty.
        /// </summary>
        void OnPausePopupQuitClicked()
        {
            ClosePausePopup();
            if (bubbleShooter.BubbleLauncher.lastBubbleShot != null)
            {
                OpenQuitConfirmationPopup();
            }
            else
            {
                RefundBoosters();
                GoToWorldMap();
            }
        }

        /// <summary>
        /// Re-enables swapping and shooting and resumes the shooter; the quit paths call this too,
        /// and GoToWorldMap then disables shooting again.
        /// </summary>
        void ClosePausePopup()
        {
            PausePopup pausePopup = popupService.GetPopup<PausePopup>("PausePopup");

            pausePopup.SfxToggleEvent -= OnPausePopupSfxToggled;
            pausePopup.BgmToggleEvent -= OnPausePopupBgmToggled;
            pausePopup.QuitEvent -= OnPausePopupQuitClicked;
            pausePopup.CloseEvent -= OnPausePopupCloseClicked;

            bubbleShooter.BubbleQueue.swappingEnabled = true;
            bubbleShooter.BubbleLauncher.shootingEnabled = true;
            bubbleShooter.Resume();
            popupService.ClosePopup(pausePopup);
        }

        /// <summary>
        /// Order: boss popup, then either the minimap win popup, which ends the chain, or the
        /// seasonal, quest and finally leaderboard or tally popups. A boss level with an active
        /// seasonal event and quest progress shows boss, seasonal, quest and then tally, each close
        /// calling back here.
        /// </summary>
        void OpenNextVictoryPopup()
        {
            bool bossBeatenPopupRequired = m_levelData.GameMode == GameMode.BossOnly.ToString() || m_levelData.GameMode == GameMode.BossWithNpc.ToString();

            if (bossBeatenPopupRequired && !m_hasShownBossBeatenPopup)
            {
                m_hasShownBossBeatenPopup = true;
                OpenBossBeatenPopup();
            }
            else if (isMinimapLevel)
            {
                OpenMinimapEventWinPopup();
            }
            else
            {
                ActiveSeasonalEvent currentSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
                bool seasonalEventInProgress = currentSeasonalEvent != null;

                if (seasonalEventInProgress && !m_hasShownLevelsChallengeVictoryPopup)
                {
                    m_hasShownLevelsChallengeVictoryPopup = true;
                    OpenSeasonalEventProgressPopup(currentSeasonalEvent);
                }
                else if (HasPapaQuestProgress() && !m_hasShownPapasQuestVictoryPopup)
                {
                    m_hasShownPapasQuestVictoryPopup = true;
                    OpenPapaQuestVictoryFlowPopup();
                }
                else if (isInfinityLevel)
                {
                    OpenHeftysLeaderboardPopup();
                }
                else
                {
                    OpenMissionTallyScreen();
                }
            }
        }
    }
}
