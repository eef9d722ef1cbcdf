/*
 * Extends the base shooter with collection goals for item and NPC bubbles, a super meter, in-level
 * and pre-level boosters, and progress reporting to quests, challenges and seasonal events. Load
 * sets up the super and collection state before the base load runs. Pops and drops arrive in
 * OnBubblePopped and OnBubbleDropped, which advance goals, the super meter, mode trackers and
 * per-turn counters before passing on to the base class. The rainbow, zap and super activations
 * set flags that EndTurnSequence clears. IsGameWon decides a win from the goals or from the bubble
 * types still on the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexBubbleShooter : PlaymakerBubbleShooter, ICollectionBubbleShooter, ISuperBubbleShooter
    {
        [SerializeField] private SuperManager m_superManager;

        [SerializeField] private GameObject m_fireworksVFX = null;
        /// <summary>
        /// Fireworks instance for the current turn; while it is non-null no further fireworks
        /// spawn, and StartTurnSequence clears it, so at most one spawns per turn.
        /// </summary>
        private GameObject m_currentFireworksVFX;
        [SerializeField] private AudioClip m_fireworksShortSFX = null;
        
        [SerializeField] private AudioClip m_starShowerSfx = null;
        [SerializeField] private AudioClip m_starBubbleIntroSfx = null;
        [SerializeField] private GameObject m_starBubbleIntroVFXPrefab = null;
        /// <summary>
        /// Seconds to wait after shuffling candidates before the first bubble is replaced in the
        /// star shower sequence.
        /// </summary>
        [SerializeField] private float m_starBubblePopDelay = 1;
        /// <summary>
        /// Seconds between successive bubble replacements in the star shower sequence.
        /// </summary>
        [SerializeField] private float m_starBubblePopInterval = 0.25f;
        [SerializeField] private float m_starBubbleScaleDuration = 0.3f;
        
        [SerializeField] private GameObject m_moreBubblesAnimationPrefab = null;
        /// <summary>
        /// Seconds the more-bubbles animation stays on screen before it is destroyed and the queue
        /// count is raised.
        /// </summary>
        [SerializeField] private float m_moreBubblesAnimationDuration = 2f;

        [SerializeField] private AudioClip m_horizontalZapActivationSfx = null;
        [SerializeField] private AudioClip m_verticalZapActivationSfx = null;
        [SerializeField] private AudioClip m_colorClearActivationSfx = null;

        /// <summary>
        /// Raised once per matching goal hit in CheckForCollectionProgress, with the goal's
        /// quantity before and after the increment.
        /// </summary>
        public event Action<ItemProgress> CollectionCountUpdated;
        /// <summary>
        /// Raised when the pre-level booster activation finishes, or straight away when there are
        /// no pre-level boosters.
        /// </summary>
        public event Action PrelevelBoosterActivationSequenceEndEvent;

        public int levelIndex;

        private PapaQuestService m_papaQuestService;
        /// <summary>
        /// Stays unset unless SetupPapaQuests finds a mission in progress; every use checks it for
        /// null.
        /// </summary>
        public ActivePapaQuest papaQuest;
        private ChallengeManager _mChallengeManager;
        public ActiveChallengeData challengeData;
        public ActiveSeasonalEvent activeSeasonalEventData;

        /// <summary>
        /// Popped plus dropped bubbles since the last throw or turn start; reaching 10 triggers the
        /// bonus fireworks.
        /// </summary>
        private int m_bubblesDroppedOrPoppedThisTurn = 0;
        
		public SuperManager super
        {
            get { return m_superManager; }
        }

        public ItemGoal[] collectionGoals
        {
            // Returns a new array of newly constructed goals, so a caller that edits the result
            // does not change m_itemGoals.
            get
            {
                if (m_itemGoals == null)
                {
                    return new ItemGoal[0];
                }
                ItemGoal[] result = new ItemGoal[m_itemGoals.Length];
                for (int i = 0; i < m_itemGoals.Length; i++)
                {
                    result[i] = new ItemGoal(m_itemGoals[i]);
                }
                return result;
            }
		}

        /// <summary>
        /// True only for the RescueMivilin and BossWithNpc game modes; set during Load.
        /// </summary>
        public bool isCollectionLevel { get; private set; }
        /// <summary>
        /// Counts popped or dropped bubbles other than the launcher's last shot; reset at turn
        /// start.
        /// </summary>
        public int nonThrownBubblesPoppedThisTurn { get; private set; }
        public HashSet<BoosterType> prelevelBoosters { get; set; }

        /// <summary>
        /// Six-entry scratch buffer that GetNeighborsNonAlloc fills with hex neighbors;
        /// GetBubblesToJiggle overwrites it on every call.
        /// </summary>
        private VectorHex[] neighborIndices = new VectorHex[]
        {
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
        };

        /// <summary>
        /// Reusable buffer passed by ref to GetAllCellsNonAlloc in IsGameWon.
        /// </summary>
        private IBubble[] m_allBubblesForIsGameWonCheck;
        private bool m_isSuperActive;

		private ItemGoal[] m_itemGoals;
        private Dictionary<BoosterType, int> m_usedBoosters;
        /// <summary>
        /// Original layer of each bubble moved to layer 20 by the color clear booster, used to
        /// restore it later.
        /// </summary>
        private Dictionary<IBubble, int> m_cachedBubblesLayer;

        public void SetupPapaQuests(PapaQuestService questService)
        {
            m_papaQuestService = questService;

            // Quest state is only fetched while a mission is in progress; otherwise papaQuest
            // keeps its previous value.
            if (m_papaQuestService.missionIsInProgress)
            {
                papaQuest = m_papaQuestService.GetCurrentQuestState();
            }
        }

        public void SetupDataForModes()
        {
            // Challenge state is always fetched, but BubblePopped, SuperActivated and WinLevel are
            // only forwarded to it while challengeIsInProgress is true.
            challengeData = ChallengeManager.GetCurrentChallengeState();

            if (SeasonalEventManager.seasonalEventInProgress)
            {
                activeSeasonalEventData = SeasonalEventManager.GetCurrentSeasonalEventState();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The low-queue warning is optional on the launcher and is bound only when the
            // component exists.
            var bcw = BubbleLauncher.GetComponent<BubbleQueueLowWarning>();
            if (bcw != null)
            {
                bcw.BindTo(this);
            }

            // The dictionary is reused across initializations, so counts from an earlier run are
            // cleared rather than carried over.
            if (m_usedBoosters == null)
            {
                m_usedBoosters = new Dictionary<BoosterType, int>();
            }
            else
            {
                m_usedBoosters.Clear();
            }

            WinEventStart += WinEventLannodex;
            SetupAimLine();
            m_superManager.Init(BubbleQueue, BubbleLauncher);
        }

        private void SetupAimLine()
        {
            // If constants are not loaded or the key is missing, the launcher keeps whatever aim
            // line mode it already has.
            if (GameConstants.ConstantsLoaded)
            {
                string aimGroup = "CONTROL";
                if (GameConstants.TryGetString("AIMLINE_GROUP", out aimGroup))
                {
                    // Only the value "A" selects the two-bounce aim line; any other value selects
                    // the basic line.
                    var isInAimTestGroup = aimGroup == "A";
                    BubbleLauncher.aimLineMode = isInAimTestGroup
                        ? BubbleLauncher.AimLineMode.bounces2
                        : BubbleLauncher.AimLineMode.basic;
                }
            }
        }

		protected override void Bind()
        {
            // The super animation hook is attached before the base binding runs; UnBind detaches
            // it in the same order.
            BindToMivilinBoard();
            base.Bind();
        }

        private void BindToMivilinBoard()
        {
            var mivilinBoard = Board as MivilinBoard;

            // Without a MivilinBoard the super animation is not subscribed, and the error is
            // logged.
            if (mivilinBoard == null)
            {
                Debug.LogError("LannodexBubbleShooter should have a MivilinBoard assigned.");
                return;
            }

            mivilinBoard.SuperActivated += super.PlaySuperAnim;
        }
        
        protected override void UnBind()
        {
            UnbindFromMivilinBoard();
            base.UnBind();
        }
        
        private void UnbindFromMivilinBoard()
        {
            var mivilinBoard = Board as MivilinBoard;

            // Nothing was subscribed in BindToMivilinBoard when the board is not a MivilinBoard,
            // so there is nothing to detach.
            if (mivilinBoard == null)
            {
                return;
            }

            mivilinBoard.SuperActivated -= super.PlaySuperAnim;
        }

        public ILevelData levelData { get; protected set; }

		public override void Load(ILevelData levelData, int levelIndex, bool testing)
		{
            this.levelIndex = levelIndex;
            var converted = levelData;
			this.levelData = converted;

			MivilinBoard board = Board as MivilinBoard;
            // Super and collection state are filled before base.Load, so anything the base load
            // triggers already sees isCollectionLevel and m_itemGoals set.
            super.LoadSuperStuff(converted, board, levelIndex);
			LoadCollectionStuff(converted);
			base.Load(levelData, levelIndex, testing);
        }

        protected void LoadCollectionStuff(ILevelData levelDataToLoad)
        {
            isCollectionLevel = IsCollectionLevel(levelDataToLoad);
            if (isCollectionLevel == false)
            {
                return;
            }

            // An NPC goal takes precedence: when any NPC bubble has an id, the level gets one goal
            // of quantity 1 and item bubbles are not counted as goals.
            npcIdToCollect = GetNpcIdToCollect(levelDataToLoad);
            if (string.IsNullOrEmpty(npcIdToCollect))
            {
                m_itemGoals = GetItemGoals(levelDataToLoad);
            }
            else
            {
                ItemGoal npcGoal = new ItemGoal();
                npcGoal.itemName = npcIdToCollect;
                LogIt.Log(Time.frameCount + " LannodexBubbleShooter got npcGoal.itemName: " + npcGoal.itemName);
                npcGoal.totalQuantity = 1;
                npcGoal.currentQuantity = 0;
                m_itemGoals = new ItemGoal[] { npcGoal };
            }
        }

        /// <summary>
        /// Populate the goal array from the items in the level data
        /// For collection levels the goal array is meaningless, so it's used
        ///     for display and bookkeeping purposes.
        /// </summary>
        /// <param name="lData">The level data to use to create item goals</param>
        /// <returns>The populated item goals</returns>
        private ItemGoal[] GetItemGoals(ILevelData lData)
        {
            // Groups item bubbles by item id; for example three type-2 bubbles with ids a, a and b
            // give goals a at 0 of 2 and b at 0 of 1.
            Dictionary<string, ItemGoal> goals = new Dictionary<string, ItemGoal>();

            for (int i = 0; i < lData.bubbles.Count; i++)
            {
                if (lData.bubbles[i].bubbleType == 2)
                {
                    string itemName = ItemBubble.GetItemId(lData.bubbles[i].bubbleData);
                    ItemGoal goal;
                    // The first sighting of an id starts a goal at 0 of 1; later sightings raise
                    // its total by one.
                    if (goals.TryGetValue(itemName, out goal))
                    {
                        ++goal.totalQuantity;
                    }
                    else
                    {
                        goal.itemName = itemName;
                        goal.currentQuantity = 0;
                        goal.totalQuantity = 1;
                    }
                    // The entry is stored back under its name after every change so the dictionary
                    // holds the updated totals.
                    goals[itemName] = goal;
                }
            }
            // The goal order follows the dictionary's enumeration of its values.
            ItemGoal[] result = new ItemGoal[goals.Count];
            int index = 0;
            foreach (var goal in goals.Values)
            {
                result[index++] = goal;
            }
            return result;
        }

        private string GetNpcIdToCollect(ILevelData levelDataToInspect)
        {
            // Returns the first non-empty NPC id among type-33 bubbles, scanning in level-data
            // order; null when none has one.
            for (int i = 0; i < levelDataToInspect.bubbles.Count; i++)
            {
                if (levelDataToInspect.bubbles[i].bubbleType == 33)
                {
                    Dictionary<string, object> bubbleData = levelDataToInspect.bubbles[i].bubbleData;

                    string npcId = NpcBubble.GetNpcId(bubbleData);
                    if (string.IsNullOrEmpty(npcId) == false)
                    {
                        return npcId;
                    }
                }
            }

            return null;
        }
		
		internal void FillSuperMeter()
        {
            super.Fill();
        }

		protected override void OnBubbleAddedOnBoard(IBubble bubble)
        {
            base.OnBubbleAddedOnBoard(bubble);

            var dentGumBubble = bubble as TripleDentGumBubble;
            if (dentGumBubble != null)
            {
                // Triple dent gum bubbles need a reference to the queue, handed over as soon as
                // they are placed on the board.
                dentGumBubble.ResolveDependency(BubbleQueue);
            }
        }

		protected override void OnBubbleLauncherStartedThrow(IBubble thrownBubble)
        {
            // Throwing the color clear bubble puts every bubble cached by
            // SetAllBubblesOnSinkHoleLayer back on its original layer before the throw proceeds.
            if (thrownBubble is ColorClearBoosterBubble)
            {
                RestoreAllBubblesToOriginalLayer();
            }

            // Each throw spends one bubble from the level stats and restarts the per-throw pop and
            // drop count used by the fireworks threshold.
            --UserLevelStats.bubblesRemaining;
            ++UserLevelStats.bubblesUsed;
            m_bubblesDroppedOrPoppedThisTurn = 0;

            base.OnBubbleLauncherStartedThrow(thrownBubble);
        }
        
        protected override void OnBubblePopped(IBubble bubble)
        {
            // Goal progress and the super meter are updated before the base handler runs, so later
            // game logic sees the new counts.
            CheckForCollectionProgress(bubble);
            super.IncrementSuperIfNeeded(bubble, SuperManager.PopOrDrop.Pop);

            // Mini-map levels do not report pops to quests, challenges or seasonal events.
            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) == false)
            {
                if(papaQuest != null) papaQuest.BubblePopped(bubble);

                if(challengeData != null && ChallengeManager.challengeIsInProgress)
                {
                    challengeData.BubblePopped(bubble);
                }

                if(activeSeasonalEventData != null)
                {
                    activeSeasonalEventData.BubblePopped(bubble);
                }
            }

            // The shot bubble is excluded, so only bubbles popped as a result of the shot are
            // counted.
            if (bubble != BubbleLauncher.lastBubbleShot)
            {
                ++nonThrownBubblesPoppedThisTurn;
            }

            var plusBubble = bubble as PlusBubble;
            if (plusBubble != null)
            {
                UpdateIfPlusBubble(plusBubble);
            }
            
            m_bubblesDroppedOrPoppedThisTurn++;
            // Non-forced call: fireworks appear only once this turn's pop and drop count reaches
            // 10.
            ActivateBonusFireworks(false);

            base.OnBubblePopped(bubble);
        }
        
        protected override void OnBubbleDropped(IBubble bubble)
        {
            CheckForCollectionProgress(bubble);
            super.IncrementSuperIfNeeded(bubble, SuperManager.PopOrDrop.Drop);

            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) == false)
            {
                // Drops are reported through the same BubblePopped handlers as pops.
                if(papaQuest != null) papaQuest.BubblePopped(bubble);

                if(challengeData != null && ChallengeManager.challengeIsInProgress)
                {
                    challengeData.BubblePopped(bubble);
                }

                if(activeSeasonalEventData != null)
                {
                    activeSeasonalEventData.BubblePopped(bubble);
                }
            }

            // Same rule as for pops: the launcher's last shot is not counted.
            if (bubble != BubbleLauncher.lastBubbleShot)
            {
                ++nonThrownBubblesPoppedThisTurn;
            }

            m_bubblesDroppedOrPoppedThisTurn++;
            ActivateBonusFireworks(false);

            base.OnBubbleDropped(bubble);
        }

        /// <summary>
        /// Collects non-popping, non-dropped, non-butterfly bubbles within two hex steps of the
        /// origin cell, excluding the origin itself.
        /// </summary>
        protected override IBubble[] GetBubblesToJiggle(int originCol, int originRow)
        {
            HashSet<IBubble> bubblesToJiggle = new HashSet<IBubble>();
            VectorHex origin = VectorHex.FromColumnRowCoordinates(originCol, originRow);
            // Recreates the buffer when it is missing or resized, since GetNeighborsNonAlloc fills
            // a six-slot array.
            if (neighborIndices == null || neighborIndices.Length != 6)
            {
                LogIt.Error(this, "neighborIndices should have Length 6");
                neighborIndices = new VectorHex[6];
            }
            VectorHex.GetNeighborsNonAlloc(origin, neighborIndices);
            // Only first-ring cells holding at least one eligible bubble are expanded in the
            // second pass, so empty cells do not carry the jiggle further.
            HashSet<VectorHex> occupiedNeighbors = new HashSet<VectorHex>();
            for (int i = 0; i < neighborIndices.Length; i++)
            {
                if (Board.IsValidGridPosition(neighborIndices[i]) == false)
                {
                    continue;
                }
                List<IBubble> bubbles = Board.GetCells(neighborIndices[i]);
                if (bubbles != null && bubbles.Count > 0)
                {
                    foreach (IBubble bubble in bubbles)
                    {
                        if (bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped || bubble is ButterflyBubble)
                        {
                            continue;
                        }
                        bubblesToJiggle.Add(bubble);
                        // A separate VectorHex is stored because neighborIndices is overwritten in
                        // the second pass.
                        occupiedNeighbors.Add(new VectorHex(neighborIndices[i]));
                    }
                }
            }
            foreach (VectorHex occupiedNeighbor in occupiedNeighbors)
            {
                // Second ring: neighbors of each occupied first-ring cell; cells reached twice are
                // merged by the HashSet.
                VectorHex.GetNeighborsNonAlloc(occupiedNeighbor, neighborIndices);
                for (int i = 0; i < neighborIndices.Length; i++)
                {
                    if (Board.IsValidGridPosition(neighborIndices[i]) == false)
                    {
                        continue;
                    }
                    if (neighborIndices[i].col == originCol && neighborIndices[i].row == originRow)
                    {
                        // Never jiggle the origin
                        continue;
                    }
                    List<IBubble> bubbles = Board.GetCells(neighborIndices[i]);
                    if (bubbles != null && bubbles.Count > 0)
                    {
                        foreach (IBubble bubble in bubbles)
                        {
                            if (bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped || bubble is ButterflyBubble)
                            {
                                continue;
                            }
                            bubblesToJiggle.Add(bubble);
                        }
                    }
                }
            }
            IBubble[] result = new IBubble[bubblesToJiggle.Count];
            bubblesToJiggle.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Notifies every board cell that implements the after-popping-all handler; the coroutine
        /// finishes in one step without waiting.
        /// </summary>
        public IEnumerator CheckBubbleActionsAfterPoppingAll()
        {
            foreach (IBubble handler in Board.cells)
            {
                IHandleBubbleActionAfterPoppingAll bubbleActionAfterPoppingAll = handler as IHandleBubbleActionAfterPoppingAll;
                if (bubbleActionAfterPoppingAll != null)
                {
                    bubbleActionAfterPoppingAll.OnBubbleActionAfterPoppingAll();
                }
            }
            yield break;
        }

        /// <summary>
        /// Spawns one pooled fireworks effect and sound when the per-turn pop and drop count
        /// reaches 10, or at once when forced.
        /// </summary>
        private void ActivateBonusFireworks(bool forced = false)
        {
            if (m_bubblesDroppedOrPoppedThisTurn >= 10 || forced)
            {
                // An instance already spawned this turn blocks another until StartTurnSequence
                // clears the reference.
                if (m_fireworksVFX != null && m_currentFireworksVFX == null)
                {
                    m_currentFireworksVFX = PoolManager.GetInstance(m_fireworksVFX);
                    m_currentFireworksVFX.transform.localScale = Vector3.one;
                    m_currentFireworksVFX.transform.localPosition = Vector3.zero;

                    if(m_fireworksShortSFX)
                    {
                        AudioManager.instance.PlaySoundEffect(m_fireworksShortSFX);
                    }
                }                
            }
        }

        /// <summary>
        /// Adds three bubbles to the queue and the level stats, then flies the plus bubble's effect
        /// to the counter label, or to the queue's firework spawn point when no label exists, and
        /// pools it after 0.5 seconds.
        /// </summary>
        private void UpdateIfPlusBubble(PlusBubble bubble)
        {
            var plusBubbleVFX = bubble.GetVFX();
            plusBubbleVFX.transform.position = bubble.transform.position;

            // When the queue was empty before adding, a next bubble is generated so the launcher
            // has one to shoot.
            bool wasEmpty = BubbleQueue.bubbleCount == 0;
            BubbleQueue.bubbleCount += 3;
            UserLevelStats.bubblesRemaining += 3;
            if (wasEmpty)
            {
                BubbleQueue.GenerateNextBubble();
            }
            // A second bubble is generated when the queue is larger than 2 and the count lands on
            // exactly 5; for example a count of 2 becomes 5 and triggers it.
            if (BubbleQueue.size > 2 && BubbleQueue.bubbleCount == 5)
            {
                BubbleQueue.GenerateNextBubble();
            }

            BubbleCounterLabel counter = BubbleQueue.GetComponentInChildren<BubbleCounterLabel>();
            Transform spawnPoint = BubbleQueue.bubbleFireworkSpawnPoint;
            if (counter != null)
            {
                spawnPoint = counter.transform;
            }
            plusBubbleVFX.transform.DOMove(spawnPoint.position, 0.5f).OnComplete(() =>
            {
                PoolManager.PoolObject(plusBubbleVFX);
            });
        }

        /// <summary>
        /// Looks up the goal matching the bubble's item or NPC id, raises its current quantity by
        /// one and reports before, after and total, then forces fireworks.
        /// </summary>
        private void CheckForCollectionProgress(IBubble bubble)
        {
            // Bubbles with no item id, or NPC bubbles that are not the center part, return no id
            // and count for nothing.
            string bubbleId = GetCollectionId(bubble);
            if (string.IsNullOrEmpty(bubbleId))
            {
                return;
            }

            if (m_itemGoals == null)
            {
                LogIt.Error("LannodexBubbleShooter", "Cannot check progress with null m_itemGoals");
                return;
            }

            for (int i = 0; i < m_itemGoals.Length; i++)
            {
                if (m_itemGoals[i].itemName == bubbleId)
                {
                    // With no subscriber the goal is not advanced, so the count only moves while
                    // something listens.
                    if (CollectionCountUpdated == null)
                    {
                        LogIt.Error("LannodexBubbleShooter", "CollectionCountUpdated but nothing was listening");
                    }
                    else
                    {
                        ItemProgress progress;
                        progress.stringId = bubbleId;
                        // For example a goal at 1 of 3 reports before 1, after 2, total 3.
                        progress.beforeQuantity = m_itemGoals[i].currentQuantity;
                        m_itemGoals[i].currentQuantity += 1;
                        progress.afterQuantity = m_itemGoals[i].currentQuantity;
                        progress.totalQuantity = m_itemGoals[i].totalQuantity;

                        if (CollectionCountUpdated != null)
                        {
                            CollectionCountUpdated(progress);
                        }

                        ActivateBonusFireworks(true);
                    }
                    return;
                }
            }
            // Reached only when the id matches no goal; nothing is counted.
            LogIt.Error("LannodexBubbleShooter", "Collected " + bubbleId + " but it is not a goal");
        }

        private string GetCollectionId(IBubble bubble)
        {
            ItemBubble itemBubble = bubble as ItemBubble;
            if (itemBubble != null && !string.IsNullOrEmpty(itemBubble.item))
            {
                return itemBubble.item;
            }
            NpcBubble npcBubble = bubble as NpcBubble;
            // Only the center bubble of an NPC yields its id, so a multi-cell NPC counts once.
            if (npcBubble != null && npcBubble.isCenter && !string.IsNullOrEmpty(npcBubble.npcId))
            {
                return npcBubble.npcId;
            }
            return null;
        }

        public bool IsRainbowBoosterActive { get; private set; }
        
        /// <summary>
        /// Adds one bubble to the count and inserts a type 6 bubble into the queue; the flag stays
        /// set until EndTurnSequence clears it.
        /// </summary>
        public void ActivateRainbowBubble()
        {
            IsRainbowBoosterActive = true;

            ++BubbleQueue.bubbleCount;
            BubbleQueue.InsertBubbleInQueue(6);
            BubbleQueue.Reposition();

            ++UserLevelStats.boostersUsed_rainbowBubble;
        }

        public bool IsVerticalZapBoosterActive { get; private set; }
        public bool IsHorizontalZapBoosterActive { get; private set; }

        public void ActivateHorizontalZap()
        {
            if(m_horizontalZapActivationSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_horizontalZapActivationSfx);
            }
            IsHorizontalZapBoosterActive = true;

            ++BubbleQueue.bubbleCount;
            // Inserts a type 102 bubble; the horizontal zap flag is cleared in EndTurnSequence.
            BubbleQueue.InsertBubbleInQueue(102);
            BubbleQueue.Reposition();

            ++UserLevelStats.boostersUsed_horizontalZap;
        }

        public void ActivateVerticalZap()
        {
            if(m_verticalZapActivationSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_verticalZapActivationSfx);
            }
            
            IsVerticalZapBoosterActive = true;

            ++BubbleQueue.bubbleCount;
            // Inserts a type 104 bubble; the vertical zap flag is cleared in EndTurnSequence.
            BubbleQueue.InsertBubbleInQueue(104);
            BubbleQueue.Reposition();

            ++UserLevelStats.boostersUsed_verticalZap;
        }

        public bool IsAimLineBoosterActive { get; private set; }
        public bool ColorClearIsActive
        {
            // Derived from the active queue bubble rather than a flag; a missing launcher, queue
            // or active bubble logs an error and counts as inactive.
            get
            {
                if (BubbleLauncher == null || BubbleLauncher.bubbleQueue == null || BubbleLauncher.bubbleQueue.activeBubble == null)
                {
                    LogIt.Error(this, "null bubbleLauncher or bubbleQueue or activeBubble");
                    return false;
                }
                return BubbleLauncher.bubbleQueue.activeBubble is ColorClearBoosterBubble;
            }
        }
        public bool BoosterOrSuperIsActiveInLauncher
        {
            get
            {
                // ColorClearIsActive is evaluated last, so its null-check error is only logged
                // when no flag is already set.
                return IsSuperActive
                    || IsRainbowBoosterActive || IsHorizontalZapBoosterActive || IsVerticalZapBoosterActive
                    || ColorClearIsActive;
            }
        }

        public bool IsSuperActive
        {
            get { return m_isSuperActive; }
            private set { m_isSuperActive = value; }
        }

        public string npcIdToCollect { get; private set; }

        public void ActivateColorClearBoosterBubble()
        {
            if(m_colorClearActivationSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_colorClearActivationSfx);
            }

            ++BubbleQueue.bubbleCount;
            // Inserts a type 103 bubble, then moves board bubbles to layer 20 until the color
            // clear bubble is thrown.
            BubbleQueue.InsertBubbleInQueue(103);
            BubbleQueue.Reposition();

            ++UserLevelStats.boostersUsed_colorClear;

            SetAllBubblesOnSinkHoleLayer();
        }

        private void SetAllBubblesOnSinkHoleLayer()
        {
            if(m_cachedBubblesLayer == null)
            {
                m_cachedBubblesLayer = new Dictionary<IBubble, int>();
            }
            
            // Fills the shared buffer with all board cells and returns how many entries are valid.
            int allCellsCount = Board.GetAllCellsNonAlloc(ref BubbleShooter.BubbleShooter.PreAllocatedBubbleCache);
            
            for(int i = 0; i < allCellsCount; i++)
            {
                var bub = BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[i];
                // Foam and duplicator bubbles keep their layer and are not cached.
                if(bub == null || bub is FoamBubble || bub is LannodexDuplicatorBubble)
                {
                    continue;
                }
                
                // Re-activating overwrites the cached layer with the current one, so a bubble
                // already on layer 20 would be cached as 20.
                m_cachedBubblesLayer[bub] = bub.gameObject.layer;
                bub.gameObject.layer = 20;
            }
        }

        private void RestoreAllBubblesToOriginalLayer()
        {
            if(m_cachedBubblesLayer == null)
            {
                return;
            }

            // Only bubbles still on the board and present in the cache are restored; bubbles
            // removed since then are skipped.
            int allCellsCount = Board.GetAllCellsNonAlloc(ref BubbleShooter.BubbleShooter.PreAllocatedBubbleCache);

            for(int i = 0; i < allCellsCount; i++)
            {
                var bub = BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[i];
                if(bub != null && m_cachedBubblesLayer.ContainsKey(bub))
                {
                    bub.gameObject.layer = m_cachedBubblesLayer[bub];
                }
            }
        }

        public void ActivateSuper()
        {
            // A super cannot start while a booster or another super is already active in the
            // launcher.
            if (BoosterOrSuperIsActiveInLauncher == true) { return; }

            IsSuperActive = true;

            super.ActivateSuper();

            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) == false)
            {
                // As with pops, mini-map levels skip quest, challenge and seasonal reporting of
                // the super.
                if(papaQuest != null) papaQuest.SuperActivated(super.superType);

                if(challengeData != null && ChallengeManager.challengeIsInProgress)
                {
                    challengeData.SuperActivated(super.superType);
                }
                if(activeSeasonalEventData != null)
                {
                    activeSeasonalEventData.SuperActivated(super.superType);
                }
            }

            DispatchActionEvent();
            ++UserLevelStats.superUsedAmount;
        }

        protected void WinEventLannodex ()
        {
            // The game is marked over even on mini-map levels, before the mode reporting is
            // skipped.
            GameIsOver = true;

            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) == true)
                return;

            if(papaQuest != null)
            {
                papaQuest.WinLevel(super.superType);
                // The quest state is reported and then saved back through the service.
                m_papaQuestService.SetCurrentQuestState(papaQuest, true);
            }

            if(challengeData != null)
            {
                // Challenge progress is saved even when no challenge is in progress; only the
                // WinLevel report depends on it.
                if(ChallengeManager.challengeIsInProgress){challengeData.WinLevel(super.superType);}
                ChallengeManager.SaveChallengeProgress(challengeData);
            }

            // Seasonal progress is only reported when both the instance data and the static
            // seasonal event data are present.
            if(activeSeasonalEventData != null && ActiveSeasonalEvent.seasonalEventData != null)
            {
                activeSeasonalEventData.WinLevel(super.superType);
                SeasonalEventManager.SetNewSeasonalEventData(activeSeasonalEventData, true);
            }
        }

        public override bool IsGameWon()
        {
            if (isCollectionLevel)
            {
                // Collection levels win either by completing every goal or by the base win rule.
                bool hasBeenWon = HaveGoalsBeenCompleted(m_itemGoals);
                return hasBeenWon || base.IsGameWon();
            }
            else
            {
                bool normalWin = base.IsGameWon();
                if (normalWin)
                {
                    return true;
                }

                // Without a base win, the level is still won once no bubble of types 1, 12, 87,
                // 92, 100, 95 or 97 and no ghost bubble remains.
                int cellsRemaining = Board.GetAllCellsNonAlloc(ref m_allBubblesForIsGameWonCheck);
                for (int i = 0; i < cellsRemaining; i++)
                {
                    if (m_allBubblesForIsGameWonCheck[i].bubbleType == 1 ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 12 ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 87 ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 92 ||
                        m_allBubblesForIsGameWonCheck[i] is GhostBubble ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 100 ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 95 ||
                        m_allBubblesForIsGameWonCheck[i].bubbleType == 97)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

		private bool HaveGoalsBeenCompleted(ItemGoal[] collectionGoals)
        {
            // A null or empty goal list never counts as complete, so collection levels without
            // goals rely on the base win rule.
            if (collectionGoals == null || collectionGoals.Length <= 0)
            {
                return false;
            }

            for (int i = 0; i < collectionGoals.Length; i++)
            {
                // Every goal must reach its total; for example goals at 2 of 2 and 1 of 1 pass,
                // while 1 of 2 fails.
                if (collectionGoals[i].currentQuantity < collectionGoals[i].totalQuantity)
                {
                    return false;
                }
            }

            return true;
        }
        
        public void IncrementUsedBooster(BoosterType type)
        {
            // Boosters blocked by RewardedBoosterHelper are not counted.
            if (RewardedBoosterHelper.ShouldBlockIncrement(type))
            {
                return;
            }

            int count;
            // A type seen for the first time starts at 0, so its first use stores 1.
            if (m_usedBoosters.TryGetValue(type, out count) == false)
            {
                count = 0;
            }
            m_usedBoosters[type] = count + 1;
        }

        public Dictionary<BoosterType, int> UsedBoosters { get { return m_usedBoosters; } }

        protected override IEnumerator StartTurnSequence()
        {
            // Per-turn counters and the fireworks reference are reset here, allowing new fireworks
            // this turn.
            nonThrownBubblesPoppedThisTurn = 0;
            m_bubblesDroppedOrPoppedThisTurn = 0;
            m_currentFireworksVFX = null;
            yield break;
        }

        protected override IEnumerator EndTurnSequence()
        {
            // The rainbow, zap and super flags last exactly one turn; the color clear state needs
            // no reset since it follows the active queue bubble.
            if (IsRainbowBoosterActive)
            {
                IsRainbowBoosterActive = false;
            }
            if (IsHorizontalZapBoosterActive)
            {
                IsHorizontalZapBoosterActive = false;
            }
            if (IsVerticalZapBoosterActive)
            {
                IsVerticalZapBoosterActive = false;
            }
            if (IsSuperActive)
            {
                IsSuperActive = false;
            }
            return base.EndTurnSequence();
        } 

        protected override IEnumerator WinSequence()
        {
            MivilinBoard mivilinBoard = Board as MivilinBoard;
            if (mivilinBoard != null && mivilinBoard.mivilinAnim != null)
            {
                // HideMivilin runs when the win animation completes; the base win sequence starts
                // without waiting for it.
                mivilinBoard.mivilinAnim.PlaySuperMivilinAnim("Win", HideMivilin);
            }
            yield return StartCoroutine(base.WinSequence());
        }

        protected override IEnumerator LoseSequence()
        {
            // Queued bubbles visible in the hierarchy are popped and removed when their pop ends;
            // hidden ones are removed straight away.
            for (int i = BubbleQueue.bubbles.Length - 1; i >= 0; i--)
            {
                IBubble queuedBubble = BubbleQueue.bubbles[i];
                if (queuedBubble.gameObject.activeInHierarchy)
                {
                    queuedBubble.PopEndEvent += OnBubbleQueueBubblePopEnded;
                    queuedBubble.Pop();
                }
                else
                {
                    BubbleQueue.RemoveBubble(queuedBubble);
                }
            }

            MivilinBoard mivilinBoard = Board as MivilinBoard;
            // With no board animation the wait below only depends on the queue's active bubble.
            bool isAnimationFinished = mivilinBoard == null || mivilinBoard.mivilinAnim == null;
            if (mivilinBoard != null && mivilinBoard.mivilinAnim != null)
            {
                mivilinBoard.mivilinAnim.PlaySuperMivilinAnim("Lose", () =>
                {
                    isAnimationFinished = true;
                });
            }

            // Waits until the lose animation has signalled completion and the queue has no active
            // bubble before running the base lose sequence.
            while (!isAnimationFinished || BubbleQueue.activeBubble != null)
            {
                yield return null;
            }

            yield return StartCoroutine(base.LoseSequence());
        }

        private void OnBubbleQueueBubblePopEnded(IBubble poppedBubble)
        {
            BubbleQueue.RemoveBubble(poppedBubble);
            // The handler detaches itself so a pooled bubble does not call it again on a later
            // pop.
            poppedBubble.PopEndEvent -= OnBubbleQueueBubblePopEnded;
        }

        private void HideMivilin()
        {
            MivilinBoard mivilinBoard = Board as MivilinBoard;
            if (mivilinBoard != null)
            {
                // Slides the animation to x = -50 over 2 seconds.
                mivilinBoard.mivilinAnim.transform.DOMoveX(-50f, 2f);
            }
        }

        private bool IsCollectionLevel(ILevelData lData)
        {
            ILevelData levelDataToCheck = lData;
            if (levelDataToCheck == null)
            {
                Debug.LogError("How did this happen? LannodexBubbleShooter.CheckIsRescueLevel(ILevelData) expected type LannodexLevelData but got type " + "null" + " instead.");
                return false;
            }

            // Only these two game modes are collection levels; comparison is against the enum
            // names as strings.
            return levelDataToCheck.GameMode == GameMode.RescueMivilin.ToString()
                || levelDataToCheck.GameMode == GameMode.BossWithNpc.ToString();
        }

        public Animator starShowerAnimator { get; set; }

        public void ActivatePrelevelBoosters()
        {
            // With boosters the end event is raised at the end of the coroutine; without any it is
            // raised immediately, so listeners always get it once per call.
            if (prelevelBoosters != null && prelevelBoosters.Count > 0)
            {
                StartCoroutine(ActivatePrelevelBoosterSequence());
                return;
            }

            if (PrelevelBoosterActivationSequenceEndEvent != null)
            {
                PrelevelBoosterActivationSequenceEndEvent();
            }
        }

        private IEnumerator ActivatePrelevelBoosterSequence()
        {
            // Boosters run in a fixed order, more bubbles, then star shower, then super fill,
            // whatever order the set holds them in.
            if (prelevelBoosters.Contains(BoosterType.MoreBubbles))
            {
                yield return MoreBubblesActivationSequence();
            }
            if (prelevelBoosters.Contains(BoosterType.StarShower))
            {
                yield return StarShowerActivationSequence();
            }
            if (prelevelBoosters.Contains(BoosterType.SuperFill))
            {
                FillSuperMeter();
            }
            if (PrelevelBoosterActivationSequenceEndEvent != null)
            {
                PrelevelBoosterActivationSequenceEndEvent();
            }
        }

        private IEnumerator MoreBubblesActivationSequence()
        {
            GameObject moreBubblesAnimation = Instantiate(m_moreBubblesAnimationPrefab);
            moreBubblesAnimation.transform.SetParent(BubbleLauncher.transform);
            moreBubblesAnimation.transform.localPosition = Vector3.zero;

            // The three extra bubbles are only added after the animation finishes.
            yield return new WaitForSeconds(m_moreBubblesAnimationDuration);

            Destroy(moreBubblesAnimation.gameObject);

            BubbleQueue.bubbleCount += 3;
        }

        private IEnumerator StarShowerActivationSequence()
        {                
            // starShowerAnimator has to be assigned before this runs; it is used without a null
            // check.
            starShowerAnimator.SetTrigger("Play");
            if(m_starShowerSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_starShowerSfx);
            }

            List<IBubble> topBasicBubbles = new List<IBubble>();
            // Scans the ten rows counting down from the last occupied row and keeps cells holding
            // exactly one regular bubble.
            for (int row = Board.lastOccupiedRow; row > Board.lastOccupiedRow - 10; row--)
            {
                for (int col = 0; col < Board.colCount; col++)
                {
                    int bubbleCount = Board.GetCellsNonAlloc(ref BubbleShooter.BubbleShooter.PreAllocatedBubbleCache, col, row);
                    if (bubbleCount == 1 &&
                        BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[0].bubbleType == BubbleTypes.Regular)
                    {
                        topBasicBubbles.Add(BubbleShooter.BubbleShooter.PreAllocatedBubbleCache[0]);
                    }
                }
            }

#region Randomize
            var numberInQuestion = topBasicBubbles;
            int n = numberInQuestion.Count;
            System.Random rand2 = new System.Random();
            // Fisher-Yates shuffle: each step swaps a random entry from the first n into position
            // n - 1, so the first five picks are random among the candidates.
            while (n > 1)
            {
                int k = rand2.Next(0, n) % n;
                n--;
                IBubble value = numberInQuestion[k];
                numberInQuestion[k] = numberInQuestion[n];
                numberInQuestion[n] = value;
            }
#endregion

            yield return new WaitForSeconds(m_starBubblePopDelay);

            // At most five bubbles are replaced; with fewer candidates, all of them are.
            int maxBasicNumberToPop = Mathf.Min(5, topBasicBubbles.Count);
            GameObject starBubblePrefab = BubbleDatabase.GetBubblePrefab(98);
            WaitForSeconds bubblePopInterval = new WaitForSeconds(m_starBubblePopInterval);
            for (int i = 0; i < maxBasicNumberToPop; i++)
            {
                int col = topBasicBubbles[i].col;
                int row = topBasicBubbles[i].row;
                // The regular bubble is taken off the board and pooled before a type 98 bubble
                // from the pool takes its cell.
                Board.RemoveCell(col, row, 0);
                PoolManager.PoolObject(topBasicBubbles[i].gameObject);

                GameObject newStarBubbleGameObject = PoolManager.GetInstance(starBubblePrefab);
                IBubble newStarBubble = newStarBubbleGameObject.GetComponent<IBubble>();
                newStarBubble.board = Board;
                newStarBubble.bubbleType = 98;
                Board.SetCell(col, row, newStarBubble, 0);

                GameObject starBubbleIntroVfx = PoolManager.GetInstance(m_starBubbleIntroVFXPrefab);
                starBubbleIntroVfx.transform.position = newStarBubble.gameObject.transform.position;

                // The new bubble starts at zero scale and grows to full size over
                // m_starBubbleScaleDuration.
                newStarBubble.gameObject.transform.localScale = Vector3.zero;
                newStarBubble.gameObject.transform.DOScale(Vector3.one, m_starBubbleScaleDuration);

                if(m_starBubbleIntroSfx)
                {
                    AudioManager.instance.PlaySoundEffect(m_starBubbleIntroSfx);
                }

                yield return bubblePopInterval;
            }
        }
    }
}
