/*
 * Drives the minimap event scene. Awake builds a LannodexMinimapModel, and Start hands this object
 * to the view and runs an intro coroutine. That coroutine plays the first-visit intro and sets the
 * level-node and avatar animator states from the last level outcome and the completed count. It
 * then starts a loop that refreshes the event timer and its colours. Play requests pass through
 * OpenLevel, which lets only the next unfinished level start and checks hearts first. Finishing
 * every level opens the prize popup, and running out of time opens the event-ended popup; closing
 * either one leaves the scene through the model.
 */
using System.Collections;
using QuameVio.Minimap;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MinimapViewModel : MonoViewModel, IMinimapViewModel
    {
        [SerializeField] private AudioClip m_minimapDefaultMusic;

        [SerializeField] private MonoMinimapHudView m_hudView;
        
        [SerializeField] private Animator[] m_buttonAnimators;
        [SerializeField] private Animator m_avatarAnimator;
        [SerializeField] private Animator m_bgAnimator;
        [SerializeField] private GradientColor m_timerTextGrade;
        [SerializeField] private Outline m_timerTextOutline;
        /// <summary>
        /// The plain colour set is applied while three hours or more remain, and the Alert set
        /// below that.
        /// </summary>
        [SerializeField] private Color m_timerTextTopColor;
        [SerializeField] private Color m_timerTextBottomColor;
        [SerializeField] private Color m_timerTextOutColor;
        [SerializeField] private Color m_timerTextTopAlertColor;
        [SerializeField] private Color m_timerTextBottomAlertColor;
        [SerializeField] private Color m_timerTextOutAlertColor;

        [SerializeField] private MinimapView m_view;
        /// <summary>
        /// The three delays below are in seconds and are passed to WaitForSeconds.
        /// </summary>
        [SerializeField] private float m_prizePopupDelay = 1.5f;
        [SerializeField] private float m_buttonAnimationsDelay = 1f;
        [SerializeField] private float m_introAnimationDelay = 1.5f;
        
        /// <summary>
        /// HandlePlayButtonClicked ignores clicks until this flag is true; it is set either at once
        /// when there is no previous outcome, or after the delayed button animations run.
        /// </summary>
        private bool m_buttonAnimationsDone = false;

        [SerializeField] protected Text m_eventTimerText;

        /// <summary>
        /// Set when the timer reaches zero, so UpdateRoutine opens the ended popup only once.
        /// </summary>
        private bool m_eventEnded = false;

        /// <summary>
        /// Animator parameter and trigger names for the avatar; TranNum receives an int derived
        /// from the completed-level count.
        /// </summary>
        private const string TransitionNumberAvatar = "TranNum";
        private const string NextTriggerAvatar = "Next";
        private const string FallbackTriggerAvatar = "Fallback";

        private IMinimapModel Model { get; set; }

        public PrizeAndQuantity[] PrizeAndQuantities { get { return Model.PrizeAndQuantities; } }

        private bool IsUserAllowedToPlayLevel(int levelToAttempt)
        {
            // Levels are 1-based and LevelNumberCompleted counts finished levels, so only the next
            // level passes: with 2 completed, level 3 gives index 2, which equals 2. With no model
            // only level 1 passes.
            var levelToAttemptIndexBased = levelToAttempt - 1;
            var completedLevelIndexBased = Model != null ? Model.LevelNumberCompleted : 0;
            return completedLevelIndexBased == levelToAttemptIndexBased;
        }
        
        private IMinimapHudView HudView
        {
            get { return m_hudView; }
        }

        public void HandlePlayButtonClicked()
        {
            if (!m_buttonAnimationsDone)  // buttons are not ready, so cannot play yet
                return;

            if (Model == null)
            {
                LogIt.Error(this, "null Model");
                return;
            }

            // With every level already completed, levelToAttempt exceeds numberOfLevels and
            // nothing opens.
            var levelToAttempt = Model.LevelNumberCompleted + 1;
            if (levelToAttempt <= MinimapEventManager.numberOfLevels)
                OpenLevel(levelToAttempt);
        }

        private void Awake()
        {
            // The model is created here because Start's coroutine reads it right away, and Unity
            // runs every Awake before Start.
            Model = new LannodexMinimapModel(LannodexSaveService.Instance);
        }
        
        private void Start()
        {
            // The view gets this view model before any animation state is set.
            m_view.ViewModel = this;
            StartCoroutine(InitScene());
        }

        IEnumerator InitScene()
        {
            m_buttonAnimationsDone = false;
            // The first visit records the visited flag and the server start time, plays intro
            // state 1, sends the STARTED analytics event and waits out the intro delay; later
            // visits skip straight to state 2.
            if(!Model.HasVisitedMinimapScene)
            {
                Model.HasVisitedMinimapScene = true;
                Model.TimePlayerStartedEvent = ServerTime.GetCurrentServerDateTime();
                m_bgAnimator.SetInteger("Intro",1);
                Sony.Analytics.Minimap_Event(MinimapEffector.STARTED);
                yield return new WaitForSeconds(m_introAnimationDelay);
            }
            m_bgAnimator.SetInteger("Intro",2);
            
            var lastLevelOutcome = Model.LastLevelOutcome;
            // After a loss the initial node states are still set inside TriggerAvatarAnimations,
            // because that method runs them for any non-empty outcome.
            if(lastLevelOutcome != "LOSE")
            {
                TriggerInitialButtonAnimations();
            }
            TriggerAvatarAnimations();
            StartCoroutine(UpdateRoutine());
        }
        
        public IEnumerator UpdateRoutine()
        {
            while (true)
            {
                // Polls every 0.2 seconds for as long as the coroutine runs; Unity stops it when
                // this object is destroyed.
                yield return new WaitForSeconds(0.2f);
                
                if (!m_eventEnded && m_eventTimerText != null && MinimapEventManager.timeRemaining != null)
                {
                    m_eventTimerText.text = MinimapEventManager.TimeRemainingText;
                    // Reaching zero forces the text to all zeros, marks the event ended and opens
                    // the ended popup; the flag check above stops any later ticks from repeating
                    // this.
                    if (MinimapEventManager.timeRemaining.Value.TotalSeconds <= 0)
                    {
                        m_eventTimerText.text = "00:00:00";
                        m_eventEnded = true;
                        OpenEventEndedPopup();
                    }
                }
                if(MinimapEventManager.timeRemaining != null)
                {
                    // The colour choice does not depend on m_eventEnded, so the alert colours stay
                    // on after the event ends.
                    if(MinimapEventManager.timeRemaining.Value.TotalHours < 3)
                    {
                        if(m_eventTimerText != null)
                        {
                            m_eventTimerText.color = m_timerTextTopAlertColor;
                        }
                        m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                        m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                    }
                    else
                    {
                        if(m_eventTimerText != null)
                        {
                            m_eventTimerText.color = m_timerTextTopColor;
                        }
                        m_timerTextGrade.firstColor = m_timerTextTopColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomColor;
                        m_timerTextOutline.effectColor = m_timerTextOutColor;
                    }
                }
                
            }
        }

        private void TriggerAvatarAnimations()
        {
            // The outcome is captured before ResetLevelWinStatus runs further down, so every
            // branch in this method sees the value from scene entry.
            var previousLevelOutcome = Model.LastLevelOutcome;
            if (string.IsNullOrEmpty(previousLevelOutcome) || (previousLevelOutcome == "WIN" && !Model.RogueLike))
            {
                // For example, with 2 completed, a WIN (non-rogue-like) or no outcome sets TranNum
                // to 3. A rogue-like WIN or a LOSE sets it to 2, and with 0 completed those cases
                // set it to 1.
                m_avatarAnimator.SetInteger(TransitionNumberAvatar, Model.LevelNumberCompleted + 1);
            }
            else if (Model.LevelNumberCompleted == 0)
            {
                m_avatarAnimator.SetInteger(TransitionNumberAvatar, 1);
            }
            else
            {
                m_avatarAnimator.SetInteger(TransitionNumberAvatar, Model.LevelNumberCompleted);
            }

            LannodexMinimapEventService.Instance.ResetLevelWinStatus();

            if (!string.IsNullOrEmpty(previousLevelOutcome))
            {
                if (previousLevelOutcome == "WIN")
                {
                    m_avatarAnimator.SetTrigger(NextTriggerAvatar);
                }
                else if (previousLevelOutcome == "LOSE")
                {
                    // A LOSE outside rogue-like mode sets no avatar trigger and keeps progress.
                    if (Model.RogueLike)
                    {
                        // A rogue-like LOSE sends SENT_BACK analytics, plays the Fallback trigger
                        // and resets the current event through the service.
                        Sony.Analytics.Minimap_Event(MinimapEffector.SENT_BACK);
                        m_avatarAnimator.SetTrigger(FallbackTriggerAvatar);
                        LannodexMinimapEventService.Instance.ResetCurrentMinimapEvent();
                    }
                }
                // Initial node states are set first, and the final states follow after
                // m_buttonAnimationsDelay; play clicks stay blocked until then.
                TriggerInitialButtonAnimations();
                StartCoroutine(DelayButtonAnimations());
            }
            else
            {
                // With no previous outcome there is nothing to animate, so play is enabled at
                // once.
                m_buttonAnimationsDone = true;
            }
        }

        private IEnumerator DelayButtonAnimations()
        {
            yield return new WaitForSeconds(m_buttonAnimationsDelay);
            TriggerButtonAnimations();
        }

        private void TriggerInitialButtonAnimations()
        {
            var previousLevelOutcome = Model.LastLevelOutcome;
            // NodeState values: 2 for the current node, 5 for completed nodes, 1 for locked nodes.
            // After any outcome, the node just completed also gets 2. For example, with 2
            // completed and an outcome, indices 0,1,2,3 get 5,2,2,1; with no outcome, index 1 gets
            // 5.
            for (int i = 0; i < m_buttonAnimators.Length; i++)
            {
                var animator = m_buttonAnimators[i];
                if (i == Model.LevelNumberCompleted)
                {
                    animator.SetInteger("NodeState", 2);
                }
                else if (!string.IsNullOrEmpty(previousLevelOutcome) && i == Model.LevelNumberCompleted - 1)//this condition is done for buttons that just shifted on menu close
                {
                    animator.SetInteger("NodeState", 2);
                }
                else if (i < Model.LevelNumberCompleted)
                {
                    animator.SetInteger("NodeState", 5);
                }
                else if (i > Model.LevelNumberCompleted)
                {
                    animator.SetInteger("NodeState", 1);
                }
            }
        }

        private void TriggerButtonAnimations()
        {
            // When all levels are complete this path sends WON analytics, plays the background Win
            // trigger and opens the prize popup after a delay. It returns without setting
            // m_buttonAnimationsDone, so play clicks stay ignored.
            if (Model.LevelNumberCompleted == MinimapEventManager.numberOfLevels)
            {
                Sony.Analytics.Minimap_Event(MinimapEffector.WON);
                m_bgAnimator.SetTrigger("Win");
                StartCoroutine(OpenCollectPrizePopup());
                return;
            }

            // For example, with 2 completed, index 2 gets NodeState 2 and index 1 gets 3; all
            // other nodes keep their initial state.
            for (int i = 0; i < m_buttonAnimators.Length; i++)
            {
                var animator = m_buttonAnimators[i];
                if (i == Model.LevelNumberCompleted)
                {
                    animator.SetInteger("NodeState", 2);
                }

                if (i == Model.LevelNumberCompleted - 1)
                {
                    animator.SetInteger("NodeState", 3);
                }
            }
                
            m_buttonAnimationsDone = true;
        }

        IEnumerator OpenCollectPrizePopup()
        {
            yield return new WaitForSeconds(m_prizePopupDelay);
            var minimapEventCollectPrizePopup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            if (minimapEventCollectPrizePopup != null)
            {
                // Removing the handler before adding it keeps exactly one subscription, even if
                // this popup is opened more than once.
                minimapEventCollectPrizePopup.CloseEvent -= HandleCloseCollectPrizePopup;
                minimapEventCollectPrizePopup.CloseEvent += HandleCloseCollectPrizePopup;
                m_popupService.OpenAndCloseOthers(minimapEventCollectPrizePopup);
            }
        }

        void HandleCloseCollectPrizePopup()
        {
            // The popup is looked up again by name here, and the handler is detached before the
            // popup is closed and the scene is left.
            var popup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            if (popup != null)
            {
                popup.CloseEvent -= HandleCloseCollectPrizePopup;
                m_popupService.ClosePopup(popup);
            }
            GotoCollectionScene();
        }

        /// <summary>
        /// Each access returns NewPopupService.Instance; nothing is cached.
        /// </summary>
        private IPopupService m_popupService { get { return NewPopupService.Instance; } }

        private void OpenEventEndedPopup()
        {
            var eventEndedPopup = m_popupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            // The FAILED analytics event is sent even when the popup cannot be found.
            Sony.Analytics.Minimap_Event(MinimapEffector.FAILED);
            if (eventEndedPopup != null)
            {
                eventEndedPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                eventEndedPopup.CloseEvent += LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.OpenAndCloseOthers(eventEndedPopup);
            }
        }

        void LannodexMinimapEventEndedPopupOnCloseEvent()
        {
            // Closing the popup completes the current event in the service, then closes the popup
            // and leaves the scene, in that order.
            LannodexMinimapEventService.Instance.CompleteCurrentEvent();
            CloseEventEndedPopup();
            GotoCollectionScene();
        }

        void CloseEventEndedPopup()
        {
            var eventEndedPopup = m_popupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            if (eventEndedPopup != null)
            {
                eventEndedPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.ClosePopup(eventEndedPopup);
            }
        }
        
        public void OpenLevel(int levelNumber)
        {
            // Only the next unfinished level passes this check; any other level shows a locked
            // tooltip over its button instead.
            if (IsUserAllowedToPlayLevel(levelNumber))
            {
                // With zero or fewer hearts the HUD opens its no-hearts popup and the level does
                // not start.
                if (Model != null && Model.HeartsRemaining <= 0)
                {
                    HudView.OpenNoHeartsPopup();
                    Sony.Analytics.Basic_Event("collection_play_noHearts");
                    return;
                }

                var currentEvent = MinimapEventManager.Instance.GetActiveEvent();
                // The file list is 0-based, so level 3 reads levelsFileList[2].
                var filePath = currentEvent.levelsFileList[levelNumber - 1];
                
                if (Model != null)
                {
                    Model.PlayLevel(filePath, levelNumber);
                }
            }
            else
            {
                // The tooltip is anchored at the button for the requested level, at the same
                // 0-based index as the file list.
                var toolTip = ToolTips.ToolTipService.instance.GetToolTip<ToolTips.ToolTipText>("Text");
                toolTip.toolTipText.id = "MiniMapEvent_LevelLockedText";
                ToolTips.ToolTipService.instance.OpenAt(toolTip, m_buttonAnimators[levelNumber - 1].transform.position);
                LogIt.Mukul("You are not allowed to play this level...you gotta complete Level :"+(LannodexMinimapEventService.Instance.GetCurrentEventProgress()+1));
            }
        }

        public void GotoCollectionScene()
        {
            Model.LeaveMinimapScene();
        }

        /// <summary>
        /// Editor context-menu actions that record a level win with a fixed argument, or open the
        /// ended popup without waiting for the timer.
        /// </summary>
        [ContextMenu("Force Cheat win")]
        public void ForceWin()
        {
           LannodexMinimapEventService.Instance.RecordLevelWin(5);
        }
        
        [ContextMenu("Force Time end")]
        public void ForceTimeEnd()
        {
            OpenEventEndedPopup();
        }
    }
}
