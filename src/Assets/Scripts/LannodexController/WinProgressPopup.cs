/*
 * Shows the level-win popup. When its intro starts, it resets every bar, plays the victory clip
 * over paused background music and sets the alert badge. When the intro ends, it fills the mission
 * bars: for each unit of progress gained, an icon flies from the gameplay HUD to the matching bar
 * and advances it by one. If a collected item is found in the NPC database, its bar icon is
 * enlarged with god rays before CloseEvent fires. Callers must set itemProgress, gameMode,
 * DailyGiveActive and the HUD before the intro ends. OnOutroEnd stops pending coroutines and puts
 * the enlarged icon back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using System;
using QuameVio.BubbleShooter;
using UnityEngine.SceneManagement;



namespace QuameVio.Lannodex
{
    public class WinProgressPopup : AnimatorPopup
    {
        /// <summary>
        /// Filled by the caller before the intro ends. Entry 0 drives the first bar, and every
        /// later entry animates into the second bar.
        /// </summary>
        public ItemProgress[] itemProgress;
        /// <summary>
        /// Compared against GameMode.PopBubbles.ToString() to pick the bubble-count path instead of
        /// the item-progress path.
        /// </summary>
        public string gameMode;

        /// <summary>
        /// Adding a second listener logs an error, but the listener is still added, so all
        /// subscribers stay attached.
        /// </summary>
        public event Action NextEvent
        {
            add
            {
                if (null != m_nextEvent)
                {
                    LogIt.Error(this, "Adding another listener to NextEvent");
                }
                m_nextEvent += value;
            }
            remove
            {
                m_nextEvent -= value;
            }
        }

        private event Action m_nextEvent;

        /// <summary>
        /// Fired by ClosePopupSequence. As with NextEvent, extra subscribers are logged but still
        /// added.
        /// </summary>
        public event Action CloseEvent
        {
            add
            {
                if (null != m_closeEvent)
                {
                    LogIt.Error(this, "Adding another listener to CloseEvent");
                }
                m_closeEvent += value;
            }
            remove
            {
                m_closeEvent -= value;
            }
        }

        private event Action m_closeEvent;

        [SerializeField] MivilinDatabase m_mivilinDatabase;
        [SerializeField] Text levelNumber;

        [SerializeField] RectTransform m_mainBarOneParent;
        [SerializeField] RectTransform m_mainBarTwoParent;
        [SerializeField] MissionBar m_missionBarPrefab;
        [SerializeField] ImageFillMeter m_bonusBar;
        [SerializeField] ImageFillMeter m_eventBar;
        [SerializeField] Text m_bonusProgressText;
        [SerializeField] Text m_eventProgressText;
        [SerializeField] IconDatabase m_iconDatabase;
        [SerializeField] AudioClip m_victorySFX;
        [SerializeField] AudioClip m_collectSFX;
        /// <summary>
        /// Turned off at the start of each intro.
        /// </summary>
        [SerializeField] GameObject m_bonusBarGlow;
        [SerializeField] GameObject m_eventBarGlow;
        [SerializeField] GameObject m_missionBarsGridObject;
        /// <summary>
        /// Turned on only when the enlarge animation of a collected NPC icon completes.
        /// </summary>
        [SerializeField] GameObject m_godRaysEffectObject;
        /// <summary>
        /// Shown when DailyGiveActive is above zero or the quest service reports mission updates.
        /// </summary>
        [SerializeField] GameObject m_alertBadgeObject;

        int m_levelIndex;
        /// <summary>
        /// Backs DailyGiveActive and is read only in OnIntroStart.
        /// </summary>
        int m_dailyGiveActive;

        MissionBar m_mainBarOne;
        MissionBar m_mainBarTwo;
        /// <summary>
        /// The next three fields save the enlarged icon's place in the bar layout, so
        /// ResetMivilinUnlockObjects can put it back after the outro.
        /// </summary>
        Vector2 m_originalPosObjImageOne;
        Vector2 m_originalScaleObjImageOne;
        Transform m_originalParentForObjImageOne;
        /// <summary>
        /// Guards ResetMivilinUnlockObjects, so the icon is restored only when a flight actually
        /// took it out of its bar.
        /// </summary>
        bool m_isMivilinItemCollected;
        /// <summary>
        /// The bar (one or two) whose icon is enlarged. It is set by the flight that carried an NPC
        /// item.
        /// </summary>
        MissionBar m_mivilinBar;
        GameObject m_mivilinAnimObject;
        LannodexGameplayHud m_lannodexGameplayHUD;
        /// <summary>
        /// Parameter names on the popup animator; "Complete" is also set to false on each bar's
        /// animator during the outro.
        /// </summary>
        const string firstProgressBarKey = "MissionOne";
        const string secondProgressBarKey = "MissionTwo";
        const string bonusMissionProgressBarKey = "SideMission";
        const string eventMissionProgressBarKey = "EventMission";
        const string completeKey = "Complete";

        /// <summary>
        /// Only feeds the diagnostic log in OnIntroStart that reports a missing second bar.
        /// </summary>
        bool instantiatedMainBarTwo = false;

        bool m_isUnlockSequenceAnimating = false;

        /// <summary>
        /// Warns if listeners are still attached, then drops them anyway, so a reused popup never
        /// calls the previous owner's handlers.
        /// </summary>
        public override void ClearListeners()
        {
            if (null != m_nextEvent || null != m_closeEvent)
            {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }
            m_nextEvent = null;
            m_closeEvent = null;
            base.ClearListeners();
        }

        public void SetGameplayHudObject(LannodexGameplayHud gameplayHud)
        {
            m_lannodexGameplayHUD = gameplayHud;
        }

        /// <summary>
        /// Before and after are clamped to [0, total] first. Example: before 3, after 7, total 5
        /// becomes after 5, so the bar fills from 0.6 to 1.0 and the text reads "5 / 5".
        /// </summary>
        public void ShowBonusMissionProgressBar(ItemProgress ip)
        {
            ip.beforeQuantity = Mathf.Clamp(ip.beforeQuantity, 0, ip.totalQuantity);
            ip.afterQuantity = Mathf.Clamp(ip.afterQuantity, 0, ip.totalQuantity);

            animator.SetTrigger(bonusMissionProgressBarKey);
            // The bar starts at the old ratio; fillAmount is the target it moves toward.
            m_bonusBar.SetInitialValue((float)ip.beforeQuantity / (float)ip.totalQuantity);
            m_bonusBar.fillAmount = (float)ip.afterQuantity / (float)ip.totalQuantity;
            m_bonusProgressText.text = ip.afterQuantity + " / " + ip.totalQuantity;
        }

        /// <summary>
        /// No clamping is done here, so the bar ratios and the text use the raw quantities.
        /// </summary>
        public void ShowEventProgressBar(ItemProgress ip)
        {
            animator.SetTrigger(eventMissionProgressBarKey);
            m_eventBar.SetInitialValue((float)ip.beforeQuantity / (float)ip.totalQuantity);
            m_eventBar.fillAmount = (float)ip.afterQuantity / (float)ip.totalQuantity;
            m_eventProgressText.text = ip.afterQuantity + " / " + ip.totalQuantity;
        }

        /// <summary>
        /// Waits for the victory clip to end and then resumes the saved track, but only while the
        /// active scene is still "LannodexGameplay".
        /// </summary>
        IEnumerator StartPlayingMusicAgain(AudioClip currentBGMusic)
        {
            yield return new WaitForSeconds(m_victorySFX.length);
            if (SceneManager.GetActiveScene().name == "LannodexGameplay")
            {
                AudioManager.instance.PlayBackgroundMusic(currentBGMusic);
            }
        }

        /// <summary>
        /// The bars are created here so that they exist before OnIntroStart resets them on the
        /// first showing.
        /// </summary>
        void Awake()
        {
            InstantiateMissionBars();
        }

        void Start()
        {
            animator.SetBool(completeKey, true);
        }

        /// <summary>
        /// Clones the prefab into each slot and resets it to unit scale, zero local position and an
        /// empty fill. If the prefab is missing, both bars stay null.
        /// </summary>
        void InstantiateMissionBars()
        {
            if (null == m_missionBarPrefab)
            {
                LogIt.Error("WinProgressPopup", "null m_missionBarPrefab");
                return;
            }

            LogIt.Log("Instantiating m_mainBarOne");
            m_mainBarOne = Instantiate(m_missionBarPrefab, m_mainBarOneParent);
            if (null == m_mainBarOne)
            {
                LogIt.Error("WinProgressPopup", "Instantiated null m_mainBarOne");
            }
            else
            {
                m_mainBarOne.transform.localScale = Vector3.one;
                m_mainBarOne.transform.localPosition = Vector3.zero;
                m_mainBarOne.SetInitialValue(0.0f);
            }


            LogIt.Log("Instantiating m_mainBarTwo");
            m_mainBarTwo = Instantiate(m_missionBarPrefab, m_mainBarTwoParent);
            if (null == m_mainBarTwo)
            {
                LogIt.Error("WinProgressPopup", "Instantiated null m_mainBarTwo");
            }
            else
            {
                m_mainBarTwo.transform.localScale = Vector3.one;
                m_mainBarTwo.transform.localPosition = Vector3.zero;
                m_mainBarTwo.SetInitialValue(0.0f);
                instantiatedMainBarTwo = true;
                // Frame count and hash tie this log to the error in OnIntroStart when the second
                // bar is missing there.
                LogIt.Log(Time.frameCount + " m_mainBarTwo is: " + m_mainBarTwo +". this.GetHashCode(): " + this.GetHashCode());
            }
        }

        /// <summary>
        /// Uses Unity's bool conversion, so bars that were destroyed or never created are skipped.
        /// </summary>
        public void EmptyProgressBars()
        {
            if (m_mainBarOne)
            {
                m_mainBarOne.SetInitialValue(0.0f);
            }
            
            if (m_mainBarTwo)
            {
                m_mainBarTwo.SetInitialValue(0.0f);
            }
        }

        /// <summary>
        /// Stored zero-based and shown one-based: a value of 4 displays the localized "Level" text
        /// followed by 5.
        /// </summary>
        public int levelIndex
        {
            get { return m_levelIndex; }

            set
            {
                m_levelIndex = value;
                levelNumber.text = Localization.GetText("Level", null) + " " + (value + 1);
            }
        }

        /// <summary>
        /// Runs on every showing. It clears all state from the previous win: glows, god rays, both
        /// bars hidden at alpha 0 with empty fill, and the bonus and event bars at zero.
        /// </summary>
        protected override void OnIntroStart()
        {
            m_isUnlockSequenceAnimating = false;
            m_isMivilinItemCollected = false;
            m_bonusBarGlow.SetActive(false);
			m_eventBarGlow.SetActive(false);
            m_godRaysEffectObject.SetActive(false);
            m_mainBarOne.SetInitialValue(0);
            m_mainBarOne.missionBarCanvasGroup.alpha = 0.0f;

            if (null == m_mainBarTwo)
            {
                LogIt.Error("WinProgressPopup", Time.frameCount +
                                 " Why null? instantiatedMainBarTwo: " + instantiatedMainBarTwo +
                                 ". this.GetHashCode() is " + this.GetHashCode());
            }
            if (m_mainBarTwo)
            {
                m_mainBarTwo.SetInitialValue(0);
                m_mainBarTwo.missionBarCanvasGroup.alpha = 0.0f;
            }
            m_bonusBar.fillAmount = 0;
            m_eventBar.fillAmount = 0;

            base.OnIntroStart();

            Debug.Log("REROLL PAPA QUEST");
            // The quest is rerolled before papaQuestHasMissionUpdates is read below, so the badge
            // reflects the current quest.
            PapaQuestService.instance.RerollPapaQuestIfNull();

            if (DailyGiveActive > 0 || PapaQuestService.papaQuestHasMissionUpdates)
            {
                m_alertBadgeObject.SetActive(true);
            }
            else
            {
                m_alertBadgeObject.SetActive(false);
            }
            // The current track is captured before it is stopped, so the coroutine can restart the
            // same clip after the victory sound.
            AudioClip currentBGMusic = AudioManager.instance.GetActiveBackgroundMusic();
            AudioManager.instance.StopBackgroundMusic(1);
            AudioManager.instance.PlaySoundEffect(m_victorySFX);
            StartCoroutine(StartPlayingMusicAgain(currentBGMusic));
        }

        /// <summary>
        /// Filling waits until the intro animation has finished, so the bars animate while fully
        /// visible.
        /// </summary>
        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            StartCoroutine(FillMissionProgress());
        }

        /// <summary>
        /// With no items, the popup closes after the default 2 s delay. Otherwise each bar is set
        /// up and revealed, and one flight is launched per unit gained. The close is triggered here
        /// unless an NPC item was shown; in that case HandleMivilinUnlockAnimationEnd triggers it.
        /// </summary>
        IEnumerator FillMissionProgress()
        {
            if (gameMode == global::GameMode.PopBubbles.ToString())
            {
                yield return StartCoroutine(HandlePopBubblesModeUI());
            }
            else
            {
                ItemProgress[] itemsCollected = GetItemProgressForThisLevel();
                bool isAMivilinUnlocked = false;
                LogIt.Log("FillMissionProgress got " + (null != itemsCollected ? itemsCollected.Length.ToString() : "null") +
                                 " ItemProgress.");
                
                // An empty or missing array closes the popup without animating any bar.
                if (null == itemsCollected || itemsCollected.Length <= 0)
                {
                    m_isUnlockSequenceAnimating = false;
                    StartCoroutine(ClosePopupSequence());
                    yield break;
                }

                //Set initial value
                if (itemsCollected.Length >= 1)
                {                
                    // A bar with no change this level is hidden entirely. The later loop still
                    // sets its Intro flag but launches no flights for it.
                    if (itemsCollected[0].beforeQuantity == itemsCollected[0].afterQuantity)
                    {
                        m_mainBarOneParent.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_mainBarOneParent.gameObject.SetActive(true);
                        animator.SetTrigger(firstProgressBarKey);
                        // The start fill is before/total. Example: before 2, total 5 gives 0.4.
                        float fillamount = (float) itemsCollected[0].beforeQuantity/(float) itemsCollected[0].totalQuantity;
                        m_mainBarOne.SetInitialValue(fillamount);
                        m_mainBarOne.progress = itemsCollected[0].beforeQuantity;
                        m_mainBarOne.total = itemsCollected[0].totalQuantity;

                        string iconId = itemsCollected[0].stringId;
                        // NPC items show the shared "mivilinBubble" icon. The flag also hands
                        // closing over to the unlock animation.
                        if (m_mivilinDatabase.NpcExists(iconId))
                        {
                            isAMivilinUnlocked = true;
                            iconId = "mivilinBubble";
                        }
							
                        Sprite icon = m_iconDatabase.GetIcon(iconId);
                        m_mainBarOne.icon = icon;
                    }
                }

                if (itemsCollected.Length >= 2)
                {                
                    if (itemsCollected[1].beforeQuantity == itemsCollected[1].afterQuantity)
                    {
                        m_mainBarTwoParent.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_mainBarTwoParent.gameObject.SetActive(true);
                        animator.SetTrigger(secondProgressBarKey);
                        float fillamount = (float) itemsCollected[1].beforeQuantity/(float) itemsCollected[1].totalQuantity;
                        m_mainBarTwo.SetInitialValue(fillamount);
                        m_mainBarTwo.progress = itemsCollected[1].beforeQuantity;
                        m_mainBarTwo.total = itemsCollected[1].totalQuantity;

                        string iconId = itemsCollected[1].stringId;
                        if (m_mivilinDatabase.NpcExists(iconId))
                        {
                            isAMivilinUnlocked = true;
                            iconId = "mivilinBubble";
                        }

                        Sprite icon = m_iconDatabase.GetIcon(iconId);
                        m_mainBarTwo.icon = icon;
                    }
                }

                // Gives the bar intro triggers time to play before the first icon flies.
                yield return new WaitForSeconds(0.5f);

                for (int progressIndex = 0; progressIndex < itemsCollected.Length; progressIndex++)
                {
                    if (progressIndex == 0)
                    {
                        m_mainBarOne.missionBarAnimator.SetBool("Intro", true);
                    }
                    else if (progressIndex == 1)
                    {
                        m_mainBarTwo.missionBarAnimator.SetBool("Intro", true);
                    }
                    
                    ItemProgress thisProgress = itemsCollected[progressIndex];
                    if (thisProgress.beforeQuantity == thisProgress.afterQuantity)
                    {
                        m_isUnlockSequenceAnimating = false;
                    }
                    else
                    {
                        // Example: before 2, after 5 gives three flights carrying 2→3, 3→4 and
                        // 4→5. The first has first=true and the third has last=true.
                        int numberOfItemsCollectedThisLevel = thisProgress.afterQuantity - thisProgress.beforeQuantity;
                        for (int itemCollectedThisLevelIndex = 0; itemCollectedThisLevelIndex < numberOfItemsCollectedThisLevel; itemCollectedThisLevelIndex++)
                        {
                            ItemProgress singleItemProgress = new ItemProgress();
                            singleItemProgress.stringId = thisProgress.stringId;
                            singleItemProgress.totalQuantity = thisProgress.totalQuantity;
                            singleItemProgress.beforeQuantity = thisProgress.beforeQuantity + itemCollectedThisLevelIndex;
                            singleItemProgress.afterQuantity = singleItemProgress.beforeQuantity + 1;
                            // Flights are started but not awaited. They overlap, launching 0.33 s
                            // apart, and each takes about 1.5 s.
                            StartCoroutine(FlyToMissionProgressMeter(singleItemProgress, progressIndex, 
                                (0 == itemCollectedThisLevelIndex),
                                ((numberOfItemsCollectedThisLevel - 1) == itemCollectedThisLevelIndex)));
                            yield return new WaitForSeconds(0.33f);
                        }
                    }
                }

                // The close starts right after the last launch. Its 2 s default delay covers the
                // last flight still in the air.
                if (!isAMivilinUnlocked)
                {
                    StartCoroutine(ClosePopupSequence());
                }
            }
        }

        /// <summary>
        /// Bubble mode has no per-item data. Bar one gets the HUD's tracked-bubble total and is set
        /// to full 0.33 s after its intro starts.
        /// </summary>
        IEnumerator HandlePopBubblesModeUI()
        {
            Debug.LogError("HandlePopBubblesModeUI");
            m_mainBarOneParent.gameObject.SetActive(true);

            animator.SetTrigger(firstProgressBarKey);
            m_mainBarOne.SetInitialValue(0);

            m_mainBarOne.total = m_lannodexGameplayHUD.bubbleObjectiveHud.TotalTrackedBubbles;
            string iconId = "PopBubblesIcon";
            Sprite icon = m_iconDatabase.GetIcon(iconId);
            m_mainBarOne.icon = icon;
            m_mainBarOne.missionBarAnimator.SetBool("Intro", true);
            yield return new WaitForSeconds(0.33f);

            m_mainBarOne.progress = m_mainBarOne.total;
        }

        /// <summary>
        /// Moves one icon from the HUD objective slot to a bar's icon over 1.5 s, then adds one to
        /// that bar. An NPC item then waits 2 s and starts the enlarge animation.
        /// </summary>
        IEnumerator FlyToMissionProgressMeter(ItemProgress itemProgress, int objectiveIndex, bool first, bool last)
        {
            bool isMivilinItem = false;
            string stringId = itemProgress.stringId;
            if (m_mivilinDatabase.NpcExists(stringId))
            {
                isMivilinItem = true;
                // Index 0 picks bar one and any other index picks bar two, the same choice made
                // for bar below.
                m_mivilinBar = (objectiveIndex == 0) ? m_mainBarOne : m_mainBarTwo;
                m_isMivilinItemCollected = true;
                stringId = "mivilinBubble";
            }
                
            RectTransform startTransform = objectiveIndex >= 1
                ? m_lannodexGameplayHUD.itemObjectiveHud.secondIconTransform
                : m_lannodexGameplayHUD.itemObjectiveHud.firstIconTransform;
            RectTransform endTransform = objectiveIndex >= 1 ? m_mainBarTwo.iconTransform : m_mainBarOne.iconTransform;
            
            RectTransform flyingItem = CreateIconAtHud(stringId, startTransform);


            // The lifetime is 0.1 s longer than the flight, so the icon sits on the bar briefly
            // before it is removed.
            Destroy(flyingItem.gameObject, 1.6f);

            float elapsedTime = 0f;
            Vector2 startPosition = startTransform.position;
            float zPosition = transform.position.z;
            while (elapsedTime < 1.5f)
            {
                // Eased progress from 0 to 1 over the 1.5 s flight. Position and size are both
                // lerped by this same t.
                float t = Interpolate.EaseInOutExpo(0f, 1f, elapsedTime, 1.5f);
                Vector3 newPosition = Vector2.Lerp(startPosition, endTransform.position, t);
                // Keeps the icon at a fixed z offset of 5 from the popup's own z for the whole
                // flight.
                newPosition.z = zPosition - 5.0f;
                flyingItem.position = newPosition;
                elapsedTime += Time.deltaTime;
                // If either end was destroyed mid-flight, the coroutine stops here, so that bar
                // never gets this increment.
                if (null != startTransform && null != endTransform && null != startTransform.gameObject && null != endTransform.gameObject)
                {
                    Vector2 newSize = Vector2.Lerp(startTransform.sizeDelta, endTransform.sizeDelta, t);
                    flyingItem.sizeDelta = newSize;
                }
                else
                {
                    m_isUnlockSequenceAnimating = false;
                    yield break;
                }
                yield return null;
            }
            Vector3 newEndPosition = endTransform.position;
            newEndPosition.z = zPosition - 5.0f;
            // Snaps to the exact end, because the loop exits before t reaches 1.
            if (null == flyingItem || null == flyingItem.gameObject)
            {
                LogIt.Error(this, "null flyingItem");
            }
            else
            {
                flyingItem.position = newEndPosition;
            }

            MissionBar bar = (objectiveIndex == 0) ? m_mainBarOne : m_mainBarTwo;
            if (null == bar)
            {
                LogIt.Error(this, "null bar");
            }
            else
            {
                // The bar adds one on top of its current progress. The first and last flags let
                // the bar mark the start and end of this level's run.
                bar.UpdateProgress(bar.progress + 1, first, last);
            }

            AudioManager.instance.PlaySoundEffect(m_collectSFX);

            
            // Waits one frame before the NPC check.
            yield return null;

            if (isMivilinItem)
            {
                yield return new WaitForSeconds(2.0f);
                StartMivilinUnlockAnimation();
            }
            else
            {
                m_isUnlockSequenceAnimating = false;
            }
        }

        /// <summary>
        /// Saves the icon's parent, anchored position and scale. It then moves the icon under the
        /// popup root, so it can slide and grow outside the hidden bar grid. SetParent keeps its
        /// world position, so the move starts where the icon already is.
        /// </summary>
        void StartMivilinUnlockAnimation()
        {
            m_originalParentForObjImageOne = m_mivilinBar.iconTransform.parent;
            m_originalPosObjImageOne = m_mivilinBar.iconTransform.anchoredPosition;
            m_originalScaleObjImageOne = m_mivilinBar.iconTransform.localScale;
            
            m_mivilinBar.iconTransform.SetParent(transform);
            m_mivilinBar.iconTransform.DOAnchorPosX(0.0f, 1.0f);
            // The scale tween is 0.5 s longer than the slide, and its completion shows the god
            // rays and starts the close.
            m_mivilinBar.iconTransform.DOScale(5.5f, 1.5f).OnComplete(HandleMivilinUnlockAnimationEnd);
   
            m_missionBarsGridObject.SetActive(false);
        }

        void HandleMivilinUnlockAnimationEnd()
        {
            m_godRaysEffectObject.SetActive(true);
            m_isUnlockSequenceAnimating = false;
            StartCoroutine(ClosePopupSequence());
        }

        /// <summary>
        /// Runs only after an NPC flight set the flag. DOKill stops the running tweens without
        /// completing them, so their OnComplete does not fire. The icon then returns to its saved
        /// parent, position and scale.
        /// </summary>
        void ResetMivilinUnlockObjects()
        {
            if (m_isMivilinItemCollected)
            {
                m_isMivilinItemCollected = false;
                m_mivilinBar.iconTransform.DOKill();
                m_missionBarsGridObject.SetActive(true);
                m_mivilinBar.iconTransform.SetParent(m_originalParentForObjImageOne);
                m_mivilinBar.iconTransform.anchoredPosition = m_originalPosObjImageOne;
                m_mivilinBar.iconTransform.localScale = m_originalScaleObjImageOne;
            }
            
        }

        /// <summary>
        /// Waits for delay seconds (2 s by default), then fires CloseEvent. With no listener it
        /// only logs an error.
        /// </summary>
        IEnumerator ClosePopupSequence(float delay = 2.0f)
        {
            yield return new WaitForSeconds(delay);
            
            if (null == m_closeEvent)
            {
                LogIt.Error(this, "Want to close but no on is listening");
            }
            else
            {
                m_closeEvent();
            }
        }

        /// <summary>
        /// Resets each bar's animator flags so the next showing replays the bar intros from the
        /// start.
        /// </summary>
        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            if (m_mainBarOne)
            {
                m_mainBarOne.missionBarAnimator.SetTrigger("Reset");
                m_mainBarOne.missionBarAnimator.SetBool("Intro", false);
                m_mainBarOne.missionBarAnimator.SetBool(completeKey, false);
            }

            if (m_mainBarTwo)
            {
                m_mainBarTwo.missionBarAnimator.SetTrigger("Reset");
                m_mainBarTwo.missionBarAnimator.SetBool("Intro", false);
                m_mainBarTwo.missionBarAnimator.SetBool(completeKey, false);
            }
            
        }

        /// <summary>
        /// Stopping coroutines first cancels any pending flights, close sequence and music restart
        /// before the icon is restored.
        /// </summary>
        protected override void OnOutroEnd()
        {
            StopAllCoroutines();
            ResetMivilinUnlockObjects();
            base.OnOutroEnd();
        }

        /// <summary>
        /// Returns the caller-supplied array as it stands; it may be null.
        /// </summary>
        ItemProgress[] GetItemProgressForThisLevel()
        {
            return itemProgress;
        }

        /// <summary>
        /// Must be set before the intro starts, because it is read only in OnIntroStart to decide
        /// the alert badge.
        /// </summary>
        public int DailyGiveActive
        {
            get { return m_dailyGiveActive; }
            set
            {
                m_dailyGiveActive = value;
            }
        }
        
        /// <summary>
        /// Builds a bare image under the popup's RectTransform at unit scale, sized like the HUD
        /// icon. The caller positions it every frame and schedules its destruction.
        /// </summary>
        RectTransform CreateIconAtHud(string stringId, RectTransform startTransform)
        {
            GameObject gameObject = new GameObject("Flying-" + stringId);
            RectTransform t = gameObject.AddComponent<RectTransform>();
            t.SetParent(GetComponent<RectTransform>());
            t.localScale = Vector3.one;
            var img = gameObject.AddComponent<Image>();
            img.sprite = m_iconDatabase.GetIcon(stringId);
            t.sizeDelta = startTransform.sizeDelta;

            return t;
        }
    }
}
