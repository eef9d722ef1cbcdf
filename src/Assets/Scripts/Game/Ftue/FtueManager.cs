/*
 * Runs the game's first-time tutorial (FTUE) popups. It loads every tutorial definition from a
 * JSON resource once. On each SetLevelData call it sorts the tutorials for the current level and
 * cohort into slots keyed by their open condition. Event handlers bound to the bubble shooter, the
 * game and the level-info popup then call ShowFtue when a slot's trigger fires, and they call
 * CloseEvent, which closes the current popup only when its close conditions include that event.
 * Closing a tutorial can chain a follow-up or a queued obstacle tutorial, records completion, and
 * saves it at once or on a winning game over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using Newtonsoft.Json;
using Sony;
using UnityEngine;
using UnityEngine.SceneManagement;
using IPopup = QuameVio.Popups.IPopup;

namespace QuameVio.Lannodex
{
    public class FtueManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by CreateInstance, after AddComponent returns, so Instance is still null
        /// while this component's Awake runs.
        /// </summary>
        static FtueManager m_instance;
        public static FtueManager Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The attribute makes Unity create the manager once at startup with no scene object;
        /// DontDestroyOnLoad keeps it alive across scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void CreateInstance()
        {
            GameObject go = new GameObject("FtueManager");
            m_instance = go.AddComponent<FtueManager>();
            DontDestroyOnLoad(go);
        }

        #region Constants

        private const string FTUE_DATA_FILE = "FtueData";

        /// <summary>
        /// Replaced by the FTUE_DATA_GROUP game constant once constants are loaded;
        /// LoadFtueLevelData skips any tutorial whose ftueCohort contains neither this value nor
        /// "ALL".
        /// </summary>
        string currentCohort = "CONTROL";

        #endregion

        #region Members

        /// <summary>
        /// Every tutorial definition parsed from the resource; the per-level fields below are
        /// filled from it on each SetLevelData.
        /// </summary>
        private Ftue[] m_ftues;
        private Ftue m_startFtue;
        /// <summary>
        /// Keyed by the parent tutorial's name, taken from openConditionParam; CloseCurFtue shows
        /// the entry when that parent closes.
        /// </summary>
        private Dictionary<string, Ftue> m_followupFtues;
        /// <summary>
        /// First-in, first-out queue of tutorials for obstacle bubble types found in the level;
        /// OnTurnStart shows at most one per call.
        /// </summary>
        private List<Ftue> m_obstaclesFtues;
        private Ftue m_freezeFtue;
        private Ftue m_superFullFtue;
        private Ftue m_superActivatedFtue;
        private Ftue m_lowBubblesFtue;
        /// <summary>
        /// Remaining-bubble count at which the low-bubbles tutorial opens; it stays 0 if its
        /// parameter fails to parse.
        /// </summary>
        private int m_lowBubbleAmount;
        private Ftue m_secondChanceFtue;
        /// <summary>
        /// Keyed by the turn number parsed from openConditionParam and matched against the
        /// shooter's TurnCount at each turn start.
        /// </summary>
        private Dictionary<int, Ftue> m_turnFtues;
        /// <summary>
        /// Tutorials closed this level whose completion waits for a winning game over before it is
        /// written to save data.
        /// </summary>
        private List<Ftue> m_completedFtues;

        private AnimatorPopup m_curShownPopup;
        private Ftue m_curShownFtue;

        /// <summary>
        /// Gate checked by ShowFtue: set true by SetLevelData, false when a win starts, and briefly
        /// false during a reset so that closing a tutorial chains nothing.
        /// </summary>
        private bool m_canShowFtues;

        private MivilinLevelInfoPopup m_levelInfoPopup;

        private int m_currentLevelNumber;
        QuameVio.BubbleShooter.BubbleShooter m_bubbleShooter;
        LannodexActualGame m_lannodexActualGame;
        /// <summary>
        /// Holds the previous frame's MouseInput.GetMouseDown result, so LateUpdate counts a tap
        /// only when a release follows it.
        /// </summary>
        bool wasDown;
        const float TIMEOUT_DURATION = 5;

        /// <summary>
        /// Handle of the active TimeoutRoutine, kept so CloseCurFtue can stop it when a tutorial
        /// closes some other way.
        /// </summary>
        Coroutine runningTimeoutRoutine;
        #endregion

        #region Unity Events

        /// <summary>
        /// Awake runs inside AddComponent in CreateInstance, so the definitions are loaded before
        /// any level data arrives.
        /// </summary>
        void Awake()
        {
            LoadFtueJson();
            LoadCohortFromGameConstants();
        }

        private void OnEnable()
        {
            GameConstants.ConstantsLoadedEvent += HandleGameConstantsLoadedEvent;
            SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
        }

        private void SceneManagerOnSceneUnloaded(Scene arg0)
        {
            //NOTE sometimes the level data will be initialized between the unloading and loading of a scene, which will cause us to reset at the incorrect time
            // therefore we ignore EmptyScene, as if we are coming from there we had already initialized the level data prior, and we want to not reset. Otherwise
            // we would be resetting potentially right after the level data setup, i.e. after loading the next level
            if(arg0.name != "EmptyScene") ResetFtueManager();
        }

        void OnDisable()
        {
            ResetFtueManager();
            SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
            GameConstants.ConstantsLoadedEvent -= HandleGameConstantsLoadedEvent;
        }

        /// <summary>
        /// Clears m_canShowFtues around CloseCurFtue so any follow-up or obstacle tutorial it would
        /// chain is dropped by ShowFtue, then restores the flag. After that it drops every
        /// level-scoped event binding and reference.
        /// </summary>
        void ResetFtueManager()
        {
            if (m_curShownFtue != null)
            {
                bool canShowFtues = m_canShowFtues;
                m_canShowFtues = false;
                CloseCurFtue();
                m_canShowFtues = canShowFtues;
            }
            UnbindFrom(m_bubbleShooter);
            if (m_lannodexActualGame != null)
            {
                m_lannodexActualGame.LevelInfoPopupOpened -= OnLevelInfoOpened;
                m_lannodexActualGame.LevelInfoPopupClosed -= OnLevelInfoClosed;
            }

            m_lannodexActualGame = null;
            m_levelInfoPopup = null;
            m_bubbleShooter = null;
        }

        void HandleGameConstantsLoadedEvent()
        {
            LoadCohortFromGameConstants();
        }

        /// <summary>
        /// Called from Awake and again on the constants-loaded event, which covers either load
        /// order; before constants load the cohort keeps its current value.
        /// </summary>
        void LoadCohortFromGameConstants()
        {
            if (GameConstants.ConstantsLoaded)
            {
                GameConstants.TryGetString("FTUE_DATA_GROUP", out currentCohort);
            }
        }

        /// <summary>
        /// The shooter is stored before binding so ResetFtueManager and OnDestroy can later unbind
        /// from it.
        /// </summary>
        public void SetBubbleShooter(QuameVio.BubbleShooter.BubbleShooter newBubbleShooter)
        {
            m_bubbleShooter = newBubbleShooter;
            BindTo(m_bubbleShooter);
        }

        /// <summary>
        /// Each event is removed before it is added, so calling this twice with the same game
        /// leaves one subscription per handler.
        /// </summary>
        public void SetActualGame(LannodexActualGame game)
        {
            m_lannodexActualGame = game;
            game.LevelInfoPopupOpened -= OnLevelInfoOpened;
            game.LevelInfoPopupOpened += OnLevelInfoOpened;
            game.LevelInfoPopupClosed -= OnLevelInfoClosed;
            game.LevelInfoPopupClosed += OnLevelInfoClosed;
        }

        /// <summary>
        /// levelIndex is zero-based, so index 0 gives level 1, which is matched against each
        /// tutorial's levelNumber. The per-level slots are cleared before reloading, and showing is
        /// only enabled after loading finishes.
        /// </summary>
        public void SetLevelData(BubbleShooter.ILevelData lData)
        {
            m_currentLevelNumber = BaseGameInitializer.GetLevelConfiguration<int>("levelIndex", 0) + 1;
            LogIt.Log("FtueManager sees we are on level " + m_currentLevelNumber);

            ResetFtueLevelData();
            LoadFtueLevelData(lData);
            m_canShowFtues = true;
        }

        #endregion

        #region Subscription

        void OnDestroy()
        {
            UnbindFrom(m_bubbleShooter);
        }

        /// <summary>
        /// The remove-then-add pairs keep repeated calls from stacking handlers. Super events are
        /// bound only when the shooter is a LannodexBubbleShooter, and boss events only when it is
        /// a BossBubbleShooter.
        /// </summary>
        private void BindTo(QuameVio.BubbleShooter.BubbleShooter bs)
        {
            if (bs == null)
            {
                LogIt.Error(typeof(FtueManager).Name, "Cannot bind to a null m_bubbleShooter");
                return;
            }
            bs.TurnStartEvent -= OnTurnStart;
            bs.TurnStartEvent += OnTurnStart;

            bs.TurnEndEvent -= OnTurnEnd;
            bs.TurnEndEvent += OnTurnEnd;

            bs.FirstActionEvent -= OnFirstActionEvent;
            bs.FirstActionEvent += OnFirstActionEvent;

            bs.ActionEvent -= OnAnyActionEvent;
            bs.ActionEvent += OnAnyActionEvent;

            bs.WinEventStart -= OnWinStart;
            bs.WinEventStart += OnWinStart;

            bs.GameOverEvent -= OnGameOver;
            bs.GameOverEvent += OnGameOver;

            var mivilinBS = bs as LannodexBubbleShooter;
            if (mivilinBS != null)
            {
                mivilinBS.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
                mivilinBS.super.SuperCompletelyFilled += OnSuperCompletelyFilled;

                mivilinBS.super.SuperActivatedEvent -= OnSuperActivated;
                mivilinBS.super.SuperActivatedEvent += OnSuperActivated;
            }

            var boss = bs as BossBubbleShooter;
            if (boss != null)
            {
                boss.BossLifeChanged -= OnBossFreeze;
                boss.BossLifeChanged += OnBossFreeze;

                boss.BossCounterActivated -= OnBossCounter;
                boss.BossCounterActivated += OnBossCounter;
            }

            // Re-binds through the BindTo overload matching the event's signature whenever the
            // shooter sets its bubble queue, so bubble-count events follow a replaced queue.
            bs.BubbleQueueSetEvent -= BindTo;
            bs.BubbleQueueSetEvent += BindTo;
        }

        /// <summary>
        /// Mirrors BindTo, and also removes the bubble-count handler from the shooter's current
        /// queue.
        /// </summary>
        private void UnbindFrom(QuameVio.BubbleShooter.BubbleShooter bs)
        {
            if (bs == null)
                return;
            bs.TurnStartEvent -= OnTurnStart;
            bs.TurnEndEvent -= OnTurnEnd;
            bs.FirstActionEvent -= OnFirstActionEvent;
            bs.ActionEvent -= OnAnyActionEvent;
            bs.BubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;
            bs.WinEventStart -= OnWinStart;
            bs.GameOverEvent -= OnGameOver;

            var mivilinBS = bs as LannodexBubbleShooter;
            if (mivilinBS != null)
            {
                mivilinBS.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
                mivilinBS.super.SuperActivatedEvent -= OnSuperActivated;
            }

            var boss = bs as BossBubbleShooter;
            if (boss != null)
            {
                boss.BossLifeChanged -= OnBossFreeze;
                boss.BossCounterActivated -= OnBossCounter;
            }
            UnbindFrom(bs.BubbleQueue);
        }

        private void BindTo(BubbleQueue queue)
        {
            if (queue == null) return;
            queue.BubbleCountChangeEvent += OnBubbleCountChanged;
        }

        private void UnbindFrom(BubbleQueue queue)
        {
            if (queue == null) return;
            queue.BubbleCountChangeEvent -= OnBubbleCountChanged;
        }

        /// <summary>
        /// The stored popup reference lets AddBoosterMethod top up the popup's booster display
        /// instead of the saved inventory.
        /// </summary>
        private void BindTo(MivilinLevelInfoPopup p)
        {
            m_levelInfoPopup = p;

            p.boosters.StarShowerToggleRequested += OnToggleStarShowerEvent;
            p.boosters.SuperFillToggleRequested += OnToggleSuperFillEvent;
            p.boosters.MoreBubblesRequested += OnToggleMoreBubblesEvent;
        }

        private void UnbindFrom(MivilinLevelInfoPopup p)
        {
            m_levelInfoPopup = null;

            p.boosters.StarShowerToggleRequested -= OnToggleStarShowerEvent;
            p.boosters.SuperFillToggleRequested -= OnToggleSuperFillEvent;
            p.boosters.MoreBubblesRequested -= OnToggleMoreBubblesEvent;
        }

        #endregion

        /// <summary>
        /// Resolved from the singleton on every access rather than cached.
        /// </summary>
        IPopupService m_popupService { get { return NewPopupService.Instance; } }
        LannodexSaveService m_saveService { get { return Lannodex.LannodexSaveService.Instance; } }

        #region Methods

        private void OnFirstActionEvent()
        {
            CloseEvent(Ftue.CloseCondition.FIRST_ACTION);
        }

        private void OnAnyActionEvent()
        {
            CloseEvent(Ftue.CloseCondition.ACTION);
        }

        private void OnToggleMoreBubblesEvent()
        {
            CloseEvent(Ftue.CloseCondition.MOREBUBBLESTOGGLE);
        }

        private void OnToggleStarShowerEvent()
        {
            CloseEvent(Ftue.CloseCondition.STARSHOWERTOGGLE);
        }

        private void OnToggleSuperFillEvent()
        {
            CloseEvent(Ftue.CloseCondition.SUPERFILLTOGGLE);
        }

        private void OnTurnEnd()
        {
            CloseEvent(Ftue.CloseCondition.TURN_END);
        }

        void OnTapEvent()
        {
            CloseEvent(Ftue.CloseCondition.TAP);
        }

        void OnLevelInfoClosed(MivilinLevelInfoPopup levelInfoPopup)
        {
            UnbindFrom(levelInfoPopup);
        }

        /// <summary>
        /// The start tutorial is shown each time the level-info popup opens, as long as the slot is
        /// filled.
        /// </summary>
        void OnLevelInfoOpened(MivilinLevelInfoPopup levelInfoPopup)
        {
            BindTo(levelInfoPopup);
            if (m_startFtue != null)
                ShowFtue(m_startFtue);
        }

        /// <summary>
        /// Cleared after showing, so this tutorial appears at most once per level load.
        /// </summary>
        private void OnSuperCompletelyFilled()
        {
            if (m_superFullFtue != null)
            {
                ShowFtue(m_superFullFtue);
                m_superFullFtue = null;
            }
        }

        /// <summary>
        /// Closes a tutorial waiting for the super to be tapped before it shows the one tied to
        /// activation, which is also cleared after one use.
        /// </summary>
        void OnSuperActivated()
        {
            CloseEvent(Ftue.CloseCondition.TAP_SUPER);

            if (m_superActivatedFtue != null)
            {
                ShowFtue(m_superActivatedFtue);
                m_superActivatedFtue = null;
            }
        }

        /// <summary>
        /// Obstacle tutorials are taken one per turn start in load order; a turn tutorial is shown
        /// when the shooter's TurnCount equals a key in the table.
        /// </summary>
        private void OnTurnStart()
        {
            if (m_obstaclesFtues.Count > 0)
            {
                var f = m_obstaclesFtues[0];
                m_obstaclesFtues.RemoveAt(0);
                ShowFtue(f);
            }

            Ftue turnFtue;
            if (m_turnFtues.TryGetValue(m_bubbleShooter.TurnCount, out turnFtue))
                ShowFtue(turnFtue);
        }

        /// <summary>
        /// The boss-life value is not used; any life change while the freeze tutorial is unshown
        /// starts the delayed show.
        /// </summary>
        private void OnBossFreeze(float ignore)
        {
            // Hack for FTUE bossfight having no animation after login
            if(m_freezeFtue != null && !m_freezeFtue.shown)
                StartCoroutine(WaitForFreezeAnim());
        }

        void OnBossCounter()
        {
            // Hack for FTUE bossfight having no animation after login
            if (m_freezeFtue != null && !m_freezeFtue.shown)
                ShowFtue(m_freezeFtue);
        }

        private void OnWinStart()
        {
            m_canShowFtues = false;
        }

        /// <summary>
        /// Completions collected this level are written to save data only on a win; on a loss they
        /// stay unsaved unless a tutorial saved itself when it closed.
        /// </summary>
        private void OnGameOver(bool win)
        {
            if (win)
                SaveFtuesCompleted();
        }

        /// <summary>
        /// Fires only when the count equals the threshold exactly and the queue reports it has not
        /// been low yet. The shownCount check lets the tutorial pass while the count is 0 through
        /// 3, so it can be shown at most four times.
        /// </summary>
        void OnBubbleCountChanged(int count, bool hasBeenLow)
        {
            if (!hasBeenLow && m_lowBubblesFtue != null && m_lowBubblesFtue.shownCount <= 3)
            {
                if (count == m_lowBubbleAmount)
                    ShowFtue(m_lowBubblesFtue);
            }
        }

        /// <summary>
        /// A fixed 2.7-second delay, then the shown flag is checked again because OnBossCounter may
        /// have shown the tutorial in the meantime.
        /// </summary>
        IEnumerator WaitForFreezeAnim()
        {
            yield return new WaitForSeconds(2.7f);
            if (m_freezeFtue != null && !m_freezeFtue.shown)
                ShowFtue(m_freezeFtue);
        }

        /// <summary>
        /// A tap closes a TAP tutorial only while its popup is fully on and neither the popup nor
        /// the popup service is transitioning, so the tap that opened something cannot close it.
        /// </summary>
        void LateUpdate()
        {
            if (MouseInput.GetMouseUp() && wasDown)
            {
                if (!m_popupService.isTransitioning && m_curShownPopup != null
                    && !m_curShownPopup.isTransitioningIn && !m_curShownPopup.isTransitioningOut && m_curShownPopup.isOn)
                    OnTapEvent();
            }

            wasDown = MouseInput.GetMouseDown();
        }

        /// <summary>
        /// Skipped in the level editor, when showing is disabled, and on infinity or minimap
        /// levels. The shown flag and count rise before the popup opens. All input is locked until
        /// WaitThenOpen applies the tutorial's own allowed inputs.
        /// </summary>
        void ShowFtue(Ftue ftue)
        {
            if(isLevelEditor || !m_canShowFtues)
                return;

            if (m_lannodexActualGame != null)
            {
                if (m_lannodexActualGame.isInfinityLevel || m_lannodexActualGame.isMinimapLevel)
                    return;
            }

            ftue.shown = true;
            ftue.shownCount++;
            Sony.Analytics.Tutorial_Event(ftue.name);

            InputLocker.allowedInputs = InputLocker.Inputs.NONE;
            StartCoroutine(WaitThenOpen(ftue));
        }

        /// <summary>
        /// The popup is looked up by the tutorial's prefabName. It is set up through
        /// FtueOnePanelPopup when it is one, otherwise through an FtueInitializer component if one
        /// exists. The timeout starts only when TIMEOUT is among the close conditions, and any
        /// booster grant runs after the popup is opened.
        /// </summary>
        void ShowFtueContinued(Ftue ftue)
        {
            AnimatorPopup popup = m_popupService.GetPopup<AnimatorPopup>(ftue.prefabName);
            m_curShownFtue = ftue;
            m_curShownPopup = popup;

            if (ftue.closeConditions.Contains(Ftue.CloseCondition.TIMEOUT))
                runningTimeoutRoutine = StartCoroutine(TimeoutRoutine());

            var poup = popup as FtueOnePanelPopup;
            if (poup != null)
            {
                poup.InitPopup(ftue);
            }
            else
            {
                var initializer = popup.GetComponent<FtueInitializer>();
                if (initializer != null)
                {
                    initializer.Initialize(ftue);
                }
            }

            // START tutorials are toggled on directly instead of through OpenAndCloseOthers, which
            // would close the other open popups.
            if (ftue.openCondition == Ftue.OpenCondition.START)
            {
                OpenStartFtue(popup);
            }
            else
            {
                m_popupService.OpenAndCloseOthers(popup);
            }
            if (!string.IsNullOrEmpty(ftue.addBooster))
            {
                AddBoosterMethod(ftue.addBooster);
            }
        }

        /// <summary>
        /// Waits until no popup is transitioning or active, then until the end of the frame, so the
        /// tutorial never opens over another popup. allowedInputs are OR-combined flags; an empty
        /// list leaves input at NONE.
        /// </summary>
        IEnumerator WaitThenOpen(Ftue ftue)
        {
            yield return new WaitWhile(() => m_popupService.isTransitioning || m_popupService.activePopup != null);
            yield return new WaitForEndOfFrame();

            ShowFtueContinued(ftue);
            InputLocker.Inputs allowedInputs = InputLocker.Inputs.NONE;
            foreach (InputLocker.Inputs inputs in ftue.allowedInputs)
            {
                allowedInputs |= inputs;
            }

            InputLocker.allowedInputs = allowedInputs;
        }

        void OpenStartFtue(AnimatorPopup popup)
        {
            popup.gameObjectActive = true;
            popup.isOn = true;
        }

        /// <summary>
        /// Resets the input lock, then records completion, either saved immediately or pending a
        /// win. It then stops the timeout and closes the popup, using the same direct path a START
        /// tutorial opened with. The current fields are cleared before any follow-up is shown so
        /// the follow-up can take their place.
        /// </summary>
        void CloseCurFtue()
        {
            InputLocker.Reset();

            Ftue ftue = m_curShownFtue;
            if (ftue != null)
            {
                if (ftue.saveCompleteImmediately)
                    SetComplete(ftue);
                else
                    m_completedFtues.Add(ftue);
            }

            m_curShownFtue = null;

            if (runningTimeoutRoutine != null)
            {
                StopCoroutine(runningTimeoutRoutine);
                runningTimeoutRoutine = null;
            }

            if (m_curShownPopup != null)
            {
                if (ftue != null && ftue.openCondition == Ftue.OpenCondition.START)
                    CloseStartFtue(m_curShownPopup);
                else
                    m_popupService.ClosePopup(m_curShownPopup);
                m_curShownPopup = null;
            }

            Ftue followupFtue;
            if (ftue != null && m_followupFtues != null && m_followupFtues.TryGetValue(ftue.name, out followupFtue))
                ShowFtue(followupFtue);

            // Show any ftues waiting for an obstacle to appear
            if (ftue != null) 
            {
                if(ftue.obstacleId != BallType.None)
                    OnTurnStart();
            }
        }

        /// <summary>
        /// The popup is turned off first; its GameObject is deactivated only once the outro
        /// animation has ended.
        /// </summary>
        void CloseStartFtue(AnimatorPopup popup)
        {
            popup.OutroEndEvent += DisableStartFtue;
            popup.isOn = false;
        }

        /// <summary>
        /// Removes itself from the event so it runs once per close.
        /// </summary>
        void DisableStartFtue(IPopup popup)
        {
            popup.OutroEndEvent -= DisableStartFtue;
            popup.gameObjectActive = false;
        }

        /// <summary>
        /// The handle is cleared before CloseEvent so that CloseCurFtue does not try to stop this
        /// coroutine while it is running.
        /// </summary>
        IEnumerator TimeoutRoutine()
        {
            yield return new WaitForSeconds(TIMEOUT_DURATION);
            runningTimeoutRoutine = null;
            CloseEvent(Ftue.CloseCondition.TIMEOUT);

        }

        /// <summary>
        /// Every close trigger comes through here; an event the current tutorial does not list
        /// leaves it open.
        /// </summary>
        void CloseEvent(Ftue.CloseCondition closeCondition)
        {
            if (m_curShownFtue != null && m_curShownFtue.closeConditions.Contains(closeCondition))
            {
                CloseCurFtue();
            }
        }

        /// <summary>
        /// Tops the inventory up to 3 rather than adding 3: with 1 in stock, 2 are added and the
        /// count becomes 3, and with 3 in stock 0 are added. Counts above 3 are left alone.
        /// Enum.Parse throws when the name matches no BoosterType member.
        /// </summary>
        void AddBoosterMethod(string boosterType)
        {
            int current;
            const int AMOUNT_TO_ADD = 3;
            BoosterType btype = (BoosterType)Enum.Parse(typeof(BoosterType), boosterType);
            // With the level-info popup bound, only its three toggle boosters are handled, and the
            // HUD count is updated along with the player's inventory.
            if (m_levelInfoPopup != null)
            {
                var boosterHud = m_levelInfoPopup.boosters;
                switch (btype)
                {
                    // for booster icons on the side when wanting to change booster
                    case BoosterType.MoreBubbles:
                        if (boosterHud.moreBubblesInvCount <= AMOUNT_TO_ADD)
                        {
                            current = boosterHud.moreBubblesInvCount;
                            boosterHud.moreBubblesInvCount = AMOUNT_TO_ADD;
                            boosterHud.playerData.boosterInventory.Add(BoosterType.MoreBubbles, (AMOUNT_TO_ADD - current));
                            boosterHud.EnforceActiveMoreBubbles();
                        }
                        break;
                    case BoosterType.SuperFill:
                        if (boosterHud.superFillInvCount <= AMOUNT_TO_ADD)
                        {
                            current = boosterHud.superFillInvCount;
                            boosterHud.superFillInvCount = AMOUNT_TO_ADD;
                            boosterHud.playerData.boosterInventory.Add(BoosterType.SuperFill, (AMOUNT_TO_ADD - current));
                            boosterHud.EnforceActiveSuperFill();
                        }
                        break;
                    case BoosterType.StarShower:
                        if (boosterHud.starShowerInvCount <= AMOUNT_TO_ADD)
                        {
                            current = boosterHud.starShowerInvCount;
                            boosterHud.starShowerInvCount = AMOUNT_TO_ADD;
                            boosterHud.playerData.boosterInventory.Add(BoosterType.StarShower, (AMOUNT_TO_ADD - current));
                            boosterHud.EnforceActiveStarShower();
                        }
                        break;
                    default:
                        LogIt.Error(typeof(FtueManager).Name, "Unrecocnized boosterType: " + boosterType);
                        return;
                }
            }
            else
            {
                // Without the popup, the saved inventory reached through the game HUD is topped up
                // for five booster types; any other type does nothing.
                if (boosterType == BoosterType.SuperFill.ToString())
                {
                    var mivilinBoosterInv = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    current = mivilinBoosterInv.GetQuantity(BoosterType.SuperFill);
                    if (current <= AMOUNT_TO_ADD)
                    {
                        mivilinBoosterInv.Add(BoosterType.SuperFill, (AMOUNT_TO_ADD - current));
                    }
                }
                if (btype == BoosterType.RainbowBubble)
                {
                    var mivilinBoosterInv = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    current = mivilinBoosterInv.GetQuantity(BoosterType.RainbowBubble);
                    if (current <= AMOUNT_TO_ADD)
                    {
                        mivilinBoosterInv.Add(BoosterType.RainbowBubble, (AMOUNT_TO_ADD - current));
                    }
                }
                if (btype == BoosterType.HorizontalZap)
                {
                    var mivilinBoosterInv = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    current = mivilinBoosterInv.GetQuantity(BoosterType.HorizontalZap);
                    if (current <= AMOUNT_TO_ADD)
                    {
                        mivilinBoosterInv.Add(BoosterType.HorizontalZap, (AMOUNT_TO_ADD - current));
                    }
                }
                if (btype == BoosterType.VerticalZap)
                {
                    var mivilinBoosterInv = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    current = mivilinBoosterInv.GetQuantity(BoosterType.VerticalZap);
                    if (current <= AMOUNT_TO_ADD)
                    {
                        mivilinBoosterInv.Add(BoosterType.VerticalZap, (AMOUNT_TO_ADD - current));
                    }
                }
                if (btype == BoosterType.ColorClear)
                {
                    var mivilinBoosterInv = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
                    current = mivilinBoosterInv.GetQuantity(BoosterType.ColorClear);
                    if (current <= AMOUNT_TO_ADD)
                    {
                        mivilinBoosterInv.Add(BoosterType.ColorClear, (AMOUNT_TO_ADD - current));
                    }
                }
            }
        }

        /// <summary>
        /// Creates new collections rather than clearing the old ones, and resets every per-level
        /// slot before LoadFtueLevelData fills them again.
        /// </summary>
        void ResetFtueLevelData()
        {
            m_startFtue = null;
            m_freezeFtue = null;
            m_superFullFtue = null;
            m_superActivatedFtue = null;
            m_lowBubblesFtue = null;
            m_lowBubbleAmount = 0;
            m_turnFtues = new Dictionary<int, Ftue>();
            m_followupFtues = new Dictionary<string, Ftue>();
            m_completedFtues = new List<Ftue>();
            m_obstaclesFtues = new List<Ftue>();
        }

        /// <summary>
        /// If parsing throws, the error is logged and the definitions become an empty array, so no
        /// tutorial loads.
        /// </summary>
        void LoadFtueJson()
        {
            try
            {
                // Load from Resources with TextAsset
                TextAsset textAsset = Resources.Load(FTUE_DATA_FILE) as TextAsset;
                if (textAsset != null)
                    m_ftues = JsonConvert.DeserializeObject<Ftue[]>(textAsset.text);
            }
            catch (Exception e)
            {
                LogIt.Error(typeof(FtueManager).Name, e.Message);
                m_ftues = new Ftue[0];
            }
        }

        /// <summary>
        /// Loads the ftues into the appropriate variables depending on the openCondition.
        /// </summary>
        /// <param name="levelData"></param>
        void LoadFtueLevelData(BubbleShooter.ILevelData levelData)
        {
            // levelNumber -1 marks a tutorial for every level. Slots that take one tutorial keep
            // the first match, so the order of entries in the data decides which one wins.
            var tempFtues = m_ftues.Where(ftue => ftue.levelNumber == m_currentLevelNumber || ftue.levelNumber == -1);
            foreach (var ftue in tempFtues)
            {
                // Don't load completed tutorials
                if (GetComplete(ftue))
                    continue;

                if (!ftue.ftueCohort.Contains(currentCohort) && !ftue.ftueCohort.Contains("ALL"))
                {
                    continue;
                }

                // Special case for bubble ftue
                if (ftue.obstacleId != BallType.None) // non-default
                {
                    for (int i = 0; i < levelData.bubbles.Count; i++)
                    {
                        var bubbleConfig = levelData.bubbles[i];
                        if (bubbleConfig.bubbleType == ftue.obstacleId)
                        {
                            m_obstaclesFtues.Add(ftue);
                            break;
                        }
                    }
                    continue;
                }

                if (ftue.openCondition == Ftue.OpenCondition.START && m_startFtue == null)
                    m_startFtue = ftue;

                switch (ftue.openCondition)
                {
                    case Ftue.OpenCondition.START:
                        if (m_startFtue == null)
                            m_startFtue = ftue;
                        break;
                    case Ftue.OpenCondition.TURN:
                        TryLoadTurnFtue(ftue);
                        break;
                    case Ftue.OpenCondition.FOLLOWUP:
                        TryLoadFollowupFtue(ftue);
                        break;

                    case Ftue.OpenCondition.FREEZE:
                        if (m_freezeFtue == null)
                            m_freezeFtue = ftue;
                        break;
                    case Ftue.OpenCondition.SUPER_FULL:
                        if (m_superFullFtue == null)
                            m_superFullFtue = ftue;
                        break;
                    case Ftue.OpenCondition.LOW_BUBBLES:
                        LoadLowBubblesFtue(ftue);
                        break;
                    case Ftue.OpenCondition.SECOND_CHANCE:
                        LoadSecondChanceFtue(ftue);
                        break;
                    case Ftue.OpenCondition.SUPER_ACTIVATED:
                        if (m_superActivatedFtue == null)
                            m_superActivatedFtue = ftue;
                        break;
                }
            }
        }

        /// <summary>
        /// openConditionParam must parse to a positive integer: "3" registers the tutorial for turn
        /// 3, while "0" or text is ignored, and the first tutorial for a given turn wins.
        /// </summary>
        void TryLoadTurnFtue(Ftue ftue)
        {
            int turn;
            if (int.TryParse(ftue.openConditionParam, out turn) && turn > 0 && !m_turnFtues.ContainsKey(turn))
            {
                m_turnFtues[turn] = ftue;
            }
        }

        /// <summary>
        /// openConditionParam names the parent tutorial; only the first follow-up per parent is
        /// kept.
        /// </summary>
        void TryLoadFollowupFtue(Ftue ftue)
        {
            LogIt.Mukul("TryLoadFollowupFtue", null);
            var parentName = ftue.openConditionParam;
            if (!string.IsNullOrEmpty(parentName) && !m_followupFtues.ContainsKey(parentName))
            {

                m_followupFtues[parentName] = ftue;
            }
        }

        /// <summary>
        /// The tutorial is registered even when its parameter fails to parse, in which case the
        /// threshold stays 0 from the reset.
        /// </summary>
        void LoadLowBubblesFtue(Ftue ftue)
        {
            if (m_lowBubblesFtue == null)
            {
                int lowBubbleAmount;
                if (int.TryParse(ftue.openConditionParam, out lowBubbleAmount))
                {
                    m_lowBubbleAmount = lowBubbleAmount;
                }
                else
                {
                    LogIt.Error(this, "Unable to parse ftue.openConfitionParam.");
                }
                m_lowBubblesFtue = ftue;
            }
        }

        void LoadSecondChanceFtue(Ftue ftue)
        {
            if (m_secondChanceFtue == null)
                m_secondChanceFtue = ftue;
        }

        void SaveFtuesCompleted()
        {
            foreach (Ftue ftue in m_completedFtues)
                SetComplete(ftue);
        }

        void SetComplete(Ftue ftue)
        {
            m_saveService.playerData.completedFtues.Add(ftue.name);
        }

        /// <summary>
        /// Falls back to a PlayerPrefs flag keyed like "MIVILIN_FTUE_COMPLETIONS-x" for a tutorial
        /// named x. When that flag equals 1, the name is copied into save data so later checks find
        /// it there.
        /// </summary>
        bool GetComplete(Ftue ftue)
        {
            if (m_saveService.playerData.completedFtues.Contains(ftue.name))
                return true;
            string key = string.Format("{0}-{1}", "MIVILIN_FTUE_COMPLETIONS", ftue.name);
            bool completed = PlayerPrefs.GetInt(key, 0) == 1;
            if (completed)
            {
                SetComplete(ftue);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the "isTesting" level configuration, defaulting to false; when it is true,
        /// ShowFtue shows nothing.
        /// </summary>
        bool isLevelEditor
        {
            get
            {
                return BaseGameInitializer.GetLevelConfiguration<bool>("isTesting", false);
            }
        }
        #endregion
    } // Class end
} // Namespace end
