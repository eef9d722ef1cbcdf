/*
 * Runs one bubble-shooter level as a Unity MonoBehaviour. It creates the launcher, queue and
 * firework launcher, loads level data onto the board, and reacts to events from the board,
 * bubbles, launcher and queue. Init must run before Load, because Initialize creates the sets,
 * launcher and queue that Load and every handler use; Bind then subscribes the handlers and
 * OnDestroy unsubscribes them. A bubble on the board moves through the scheduled-to-pop and
 * dropping sets until it is pooled, and a landed throw is placed, offered to board handlers and
 * jiggles nearby bubbles. Turns, win, lose and second chance run as coroutines whose overridable
 * sequence step finishes before their events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuameVio.BubbleShooter {
    public abstract class BubbleShooter : MonoBehaviour {
        protected BubbleDatabase BubbleDatabase { get { return m_bubbleDatabase; } }
        [FormerlySerializedAs("bubbleDatabase")] [SerializeField] BubbleDatabase m_bubbleDatabase;
        /// <summary>
        /// Rebuilt on every Load and keyed by each randomizer's randomType; Dictionary.Add throws
        /// if two randomizers in the level data share a type.
        /// </summary>
        protected Dictionary<RandomType, ColorRandomizer> ColorRandomizers { get; set; }
        /// <summary>
        /// Set by UpdateFirstRowIndex: 0 when any anchor bubble is on the board, otherwise the
        /// board's first occupied row.
        /// </summary>
        public int FirstRowIndex { get; protected set; }
        public bool GameIsOver { get; protected set; }
        bool DroppingIsEnabled { get; set; }
        public int TurnCount { get; private set; }
        const int PreAllocationMaxSize = 3000;
        /// <summary>
        /// Static scratch buffer of 3000 slots shared by every instance and filled by
        /// GetAllCellsNonAlloc and GetCellsNonAlloc. Each fill overwrites earlier contents, so only
        /// the first "count" entries returned by the latest fill are meaningful, and a loop must
        /// finish reading before the buffer is refilled.
        /// </summary>
        public static IBubble[] PreAllocatedBubbleCache = new IBubble[PreAllocationMaxSize];
        /// <summary>
        /// Reused six-slot neighbour buffer. GetBubblesToJiggle overwrites it, so
        /// OnBubbleLauncherFinishedThrow runs both of its neighbour passes before calling that
        /// method.
        /// </summary>
        private VectorHex[] m_tempNeighborArray = new VectorHex[6];
        /// <summary>
        /// True while at least one Jiggle coroutine is running; Jiggle raises the counter on entry
        /// and lowers it on every exit path.
        /// </summary>
        public bool CurrentlyJiggling { get { return m_jigglingBubbles > 0; } }
        public static bool IsAppQuitting { get; private set; }
        bool m_madeMove;
        public bool MadeMove {
            get { return m_madeMove; }
            private set {
                var wasTrue = m_madeMove;
                m_madeMove = value;
                // FirstActionEvent fires only on a false-to-true change. Initialize resets the
                // flag to false, so after each Init the first throw fires it once and later throws
                // do not.
                if (wasTrue != m_madeMove && m_madeMove)
                    if (FirstActionEvent != null)
                        FirstActionEvent();
            }
        }

        public IBoard Board { get; set; }
        public BubbleLauncher BubbleLauncher { get; private set; }
        public BubbleQueue BubbleQueue {
            get { return m_bubbleQueue; }
            private set {
                m_bubbleQueue = value;
                // Raised on every assignment, including the one in Initialize, so listeners learn
                // which queue belongs to this shooter.
                if (BubbleQueueSetEvent != null)
                    BubbleQueueSetEvent(value);
            }
        }
        public BubbleFireworkLauncher FireworkLauncher { get; private set; }
        [SerializeField] [FormerlySerializedAs("bubbleLauncherPrefab")] private BubbleLauncher m_bubbleLauncherPrefab;
        HashSet<IBubble> m_bubblesDropping;
        HashSet<IBubble> m_bubblesScheduledToPop;
        BubbleQueue m_bubbleQueue;
        MultilayerDropUnanchoredBubblesCommand m_dropUnanchoredBubbles;
        bool Paused { get; set; }

        public bool BubblesArePopping {
            // A locked bubble is also kept in this set, so this stays true until the bubble is
            // unlocked, pops or drops.
            get { return m_bubblesScheduledToPop.Count > 0; }
        }

        public bool BubblesAreDropping {
            get { return m_bubblesDropping.Count > 0; }
        }

        public abstract void StartGame();

        public event Action<bool> GameOverEvent;
        public event Action FirstActionEvent;
        /// <summary>
        /// Starts with an anonymous empty delegate that subscribers cannot remove, so the field
        /// stays non-null and can be invoked directly.
        /// </summary>
        Action m_actionEvent = delegate { };

        public event Action ActionEvent {
            add { this.m_actionEvent += value; }
            remove { this.m_actionEvent -= value; }
        }

        public void DispatchActionEvent() {
            if (m_actionEvent != null) {
                m_actionEvent();
            }
        }

        public event Action TurnStartEvent;
        public event Action TurnEndEvent;
        public event Action SecondChanceEvent;
        bool m_isInputEnabled;

        /// <summary>
        /// The setter pushes the value to the launcher's shooting and the queue's swapping on every
        /// assignment, but raises InputEnabledChangeEvent only when the value changes. It needs the
        /// launcher and queue, so it can be used only after Initialize.
        /// </summary>
        public bool InputEnabled {
            get { return m_isInputEnabled; }
            set {
                var wasEnabled = m_isInputEnabled;
                m_isInputEnabled = value;
                BubbleLauncher.shootingEnabled = value;
                BubbleQueue.swappingEnabled = value;
                if (wasEnabled != m_isInputEnabled && InputEnabledChangeEvent != null)
                    InputEnabledChangeEvent(m_isInputEnabled);
            }
        }

        public event Action<bool> InputEnabledChangeEvent;
        public event Action IntroEvent;
        public event Action<BubbleQueue> BubbleQueueSetEvent = delegate { };

        public event Action WinEventStart;
        bool m_isWinCheatActivated = false;
        int m_jigglingBubbles = 0;

        void OnApplicationQuit() {
            IsAppQuitting = true;
        }

        void DispatchSecondChance() {
            if (SecondChanceEvent != null)
                SecondChanceEvent();
        }

        /// <summary>
        /// Initialize must come first because Bind subscribes to the board, launcher and queue that
        /// Initialize sets up.
        /// </summary>
        public void Init() {
            Initialize();
            Bind();
        }
        /// <summary>
        /// Board must already be assigned before this runs. The queue and firework launcher are
        /// fetched from the instantiated launcher object, so the prefab must carry both components.
        /// The board is initialised before the queue and launchers, which receive it.
        /// </summary>
        protected virtual void Initialize() {
            DroppingIsEnabled = true;
            
            m_bubblesScheduledToPop = new HashSet<IBubble>();
            m_bubblesDropping = new HashSet<IBubble>();
            MadeMove = false;

            m_isWinCheatActivated = false;

            this.BubbleLauncher = Instantiate(m_bubbleLauncherPrefab);
            this.BubbleQueue = this.BubbleLauncher.GetComponent<BubbleQueue>();
            this.FireworkLauncher = this.BubbleLauncher.GetComponent<BubbleFireworkLauncher>();

            this.Board.Init();
            this.BubbleQueue.Init(this.Board);
            this.BubbleLauncher.Init(this.Board, this.BubbleQueue);
            this.FireworkLauncher.Init(this.Board, this.BubbleQueue);

            // The drop command gets this shooter, so DropUnanchoredBubbles acts on the same board
            // and state.
            m_dropUnanchoredBubbles = new MultilayerDropUnanchoredBubblesCommand(this);

            m_bubbleManagerCollection = new BubbleManagerCollection();
        }
        public void Finish() {
            this.Board.Finish();
            this.FireworkLauncher.Finish();
            this.BubbleLauncher.Finish();
            this.BubbleQueue.Finish();
            Debug.LogWarning("BubbleShooter.Finish() does not Finish colorRandomizers.");
        }
        protected virtual void Bind() {
            this.Board.BubbleAddedEvent += OnBubbleAddedOnBoard;
            this.Board.BubbleRemovedEvent += OnBubbleRemovedOnBoard;
            this.BubbleLauncher.BubbleLandedEvent += OnBubbleLauncherFinishedThrow;
            this.BubbleLauncher.BubbleThrownEvent += OnBubbleLauncherStartedThrow;
            this.BubbleQueue.BubbleAddedEvent += OnBubbleAddedOnQueue;
            this.BubbleQueue.BubbleSwapEvent += OnBubbleSwapped;
        }
        /// <summary>
        /// Each target is null-checked because OnDestroy calls this even if Init never ran.
        /// BubbleLauncher is tested with Unity's object truth test, which is also false for a
        /// destroyed object.
        /// </summary>
        protected virtual void UnBind() {
            if (this.Board != null) {
                this.Board.BubbleAddedEvent -= OnBubbleAddedOnBoard;
                this.Board.BubbleRemovedEvent -= OnBubbleRemovedOnBoard;
            }
            if (BubbleLauncher) {
                this.BubbleLauncher.BubbleThrownEvent -= OnBubbleLauncherStartedThrow;
                this.BubbleLauncher.BubbleLandedEvent -= OnBubbleLauncherFinishedThrow;
            }
            if (this.BubbleQueue != null) {
                this.BubbleQueue.BubbleAddedEvent -= OnBubbleAddedOnQueue;
                this.BubbleQueue.BubbleSwapEvent -= OnBubbleSwapped;
            }
        }
        /// <summary>
        /// A bubble that never lands never gets the board handlers, so these hooks are attached at
        /// throw time and removed again when it pops.
        /// </summary>
        void OnNonLandingBubbleThrown(IBubble bubble) {
            bubble.ActivateEvent += OnBubbleActivated;
            bubble.PopEvent += OnNonLandingBubblePopped;
        }
        void OnBubbleActivated(IBubble bubble) {
        }
        void OnNonLandingBubblePopped(IBubble bubble) {
            bubble.ActivateEvent -= OnBubbleActivated;
            bubble.PopEvent -= OnNonLandingBubblePopped;
        }
        /// <summary>
        /// Requires Init. The queue's bubble count is chosen as follows: the A/B test value for
        /// level number levelIndex + 1 is used unless it is null or testing is set, and the
        /// isInfinity and isMiniMapLevel configurations restore the level's own count. For example,
        /// with a level count of 30 and an A/B value of 25, the result is 25; with testing it is
        /// 30; with isInfinity it is 30.
        /// </summary>
        public virtual void Load(ILevelData levelData, int levelIndex, bool testing = false) {
            var time = DateTime.Now;
            UnityEngine.Random.InitState(time.Millisecond);
            this.BubbleQueue.SetStartingBubbles(levelData.startingBubbles);
            CheckColorWeights(levelData.colorWeights);
            this.BubbleQueue.SetBubbleWeights(levelData.colorWeights);
            if (Lannodex.ABTesting.Instance == null) {
                LogIt.Error("ABTesting", "Missing the ABTesting instance");
            }
            var bubblesChanged = Lannodex.ABTesting.Instance?.GetBubbles(levelIndex + 1);
            // A non-null value of zero or less is only logged and is still assigned below when not
            // testing.
            if (bubblesChanged != null && bubblesChanged <= 0) {
                LogIt.Error("BubbleShooter", "Received 0 bubble count");
            }
            this.BubbleQueue.bubbleCount = bubblesChanged == null || testing ? levelData.bubbleCount : bubblesChanged.Value;

            if (BaseGameInitializer.GetLevelConfiguration("isInfinity", false)) {
                this.BubbleQueue.bubbleCount = levelData.bubbleCount;
            }
            if (BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false)) {
                this.BubbleQueue.bubbleCount = levelData.bubbleCount;
            }

            ColorRandomizers = new Dictionary<RandomType, ColorRandomizer>();
            if (levelData.colorRandomizers != null) {
                for (int i = 0; i < levelData.colorRandomizers.Length; i++) {
                    // Each randomizer is reset before it is shared, and every bubble of that
                    // randomType draws from the same instance.
                    levelData.colorRandomizers[i].ResetActiveRandomBubble();
                    ColorRandomizers.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
                }
            }

            this.Board.Clear();
            // Keeps the column count and adds 20 spare rows below the level's rows, for example 12
            // level rows become 32.
            this.Board.Resize(this.Board.colCount, levelData.rowCount + 20);
            if (levelData.bubbles != null) {
                foreach (BubbleTypeBubbleDataPair bubbleTypeBubbleDataPair in levelData.bubbles) {
                    // Initialize the bubble
                    int bubbleType = bubbleTypeBubbleDataPair.bubbleType;
                    GameObject bubblePrefab = m_bubbleDatabase.GetBubblePrefab(bubbleType);
                    var bubbleGO = PoolManager.GetInstance(bubblePrefab);
                    var bubble = bubbleGO.GetComponent<IBubble>();
                    bubble.board = this.Board;
                    bubble.bubbleType = bubbleType;
                    // SetCell below places the bubble using the col, row and layer values it holds
                    // after Load.
                    bubble.Load(bubbleTypeBubbleDataPair.bubbleData);
                    var coloredBubble = bubble as ColoredBubble;
                    if (coloredBubble != null) {
                        // Randomizes only when the bubble is randomizable and the level supplies a
                        // randomizer for its type; otherwise the loaded colour stays.
                        if (coloredBubble.isRandomizable && ColorRandomizers.ContainsKey(coloredBubble.randomType)) {
                            coloredBubble.colorRandomizer = ColorRandomizers[coloredBubble.randomType];
                            coloredBubble.Randomize();
                        }
                    }
                    var doubleColorBubble = bubble as Lannodex.Bubbles.DoubleColorBubble;
                    if (doubleColorBubble != null) {
                        if (doubleColorBubble.isRightRandomizable && ColorRandomizers.ContainsKey(doubleColorBubble.rightRandomType)) {
                            doubleColorBubble.rightColorRandomizer = ColorRandomizers[doubleColorBubble.rightRandomType];
                        }
                        if (doubleColorBubble.isLeftRandomizable && ColorRandomizers.ContainsKey(doubleColorBubble.leftRandomType)) {
                            doubleColorBubble.leftColorRandomizer = ColorRandomizers[doubleColorBubble.leftRandomType];
                        }
                        // Randomize is called whether or not either side received a randomizer.
                        doubleColorBubble.Randomize();
                    }
                    this.Board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
                }
            }
            // Captured only after all level bubbles are placed, so it reflects the starting
            // layout.
            this.Board.levelBubbleColors = this.Board.GetBubbleColorsOnBoard();
            // FirstRowIndex must be updated first because UpdateCeilingPosition reads it.
            UpdateFirstRowIndex();
            UpdateCeilingPosition();
        }

        void CheckColorWeights(ColorWeightPair[] levelDataColorWeights) {
        }
        /// <summary>
        /// Counts as an action and marks the first move. A bubble implementing IDontLandOnBoard is
        /// activated at throw time, because it never reaches the landing handler. Every board cell
        /// implementing IHandleBubbleThrown is notified, and the thrown art moves to the Foreground
        /// layer.
        /// </summary>
        protected virtual void OnBubbleLauncherStartedThrow(IBubble thrownBubble) {
            m_actionEvent();
            MadeMove = true;
            var dontLandOnBoard = thrownBubble as IDontLandOnBoard;
            if (dontLandOnBoard != null) {
                thrownBubble.Activate();
            }
            var cells = this.Board.cells;
            // Board.cells can hold empty slots; a null element casts to null and is skipped.
            foreach (IBubble cell in cells) {
                var handleBubbleThrown = cell as IHandleBubbleThrown;
                if (handleBubbleThrown != null) {
                    handleBubbleThrown.OnBubbleThrown(thrownBubble);
                }
            }
            if (thrownBubble.bubbleArt != null) {
                SetSortingLayer setSortingLayer = thrownBubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!setSortingLayer)
                    setSortingLayer = thrownBubble.bubbleArt.AddComponent<SetSortingLayer>();
                setSortingLayer.sortingLayer = "Foreground";
                // The pop hooks for a non-landing bubble are attached only when it has art.
                if (thrownBubble is IDontLandOnBoard)
                    OnNonLandingBubbleThrown(thrownBubble);
            }
        }

        /// <summary>
        /// Subscribes six per-bubble handlers that OnBubbleRemovedOnBoard removes again, so the two
        /// lists must stay in step.
        /// </summary>
        protected virtual void OnBubbleAddedOnBoard(IBubble bubble) {
            if (bubble == null) {
                LogIt.Error(this, "null bubble");
                return;
            }
            bubble.DropEvent += OnBubbleDropped;
            bubble.PopScheduledEvent += OnBubbleScheduledToPop;
            bubble.LockEvent += OnBubbleLock;
            bubble.UnlockEvent += OnBubbleUnlock;
            bubble.PopEvent += OnBubblePopped;
            bubble.ActivateEvent += OnBubbleActivated;

            if (bubble is IHandleZOrderOnBoard) {
                ((IHandleZOrderOnBoard) bubble).HandleZOrderingOnBoard();
            }
            else if (bubble.bubbleArt != null) {
                //assign board depthings
                SortingOrder depth = bubble.bubbleArt.GetComponent<SortingOrder>();
                if (!depth)
                    depth = bubble.bubbleArt.AddComponent<SortingOrder>();
                // Row-major order makes later rows draw above earlier ones, and cells further
                // right within a row draw above cells to their left. For example, with colCount
                // 11, col 3 and row 2 give 3 + 2 * 11 = 25.
                depth.sortingOrder = bubble.col + bubble.row * this.Board.colCount;
                SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!setSortingLayer)
                    setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
                setSortingLayer.sortingLayer = "Board";
            }
        }
        /// <summary>
        /// Mirrors OnBubbleAddedOnBoard exactly, so a pooled and reused bubble does not carry stale
        /// subscriptions.
        /// </summary>
        void OnBubbleRemovedOnBoard(IBubble bubble) {
            bubble.DropEvent -= OnBubbleDropped;
            bubble.PopScheduledEvent -= OnBubbleScheduledToPop;
            bubble.LockEvent -= OnBubbleLock;
            bubble.UnlockEvent -= OnBubbleUnlock;
            bubble.PopEvent -= OnBubblePopped;
            bubble.ActivateEvent -= OnBubbleActivated;
        }

        void OnBubbleAddedOnQueue(IBubble bubble) {
            if (bubble == null) {
                LogIt.Error(this, "null bubble");
                return;
            }
            if (bubble.bubbleArt != null) {
                SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!setSortingLayer)
                    setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
                setSortingLayer.sortingLayer = "BubbleQueueMiddle";
            }
        }
        /// <summary>
        /// A swap in the queue counts as an action just as a throw does.
        /// </summary>
        void OnBubbleSwapped() {
            m_actionEvent();
        }
        void OnBubbleScheduledToPop(IBubble bubble) {
            m_bubblesScheduledToPop.Add(bubble);
        }
        /// <summary>
        /// Locking reuses the scheduled-to-pop set, so a locked bubble keeps BubblesArePopping
        /// true.
        /// </summary>
        void OnBubbleLock(IBubble bubble) {
            m_bubblesScheduledToPop.Add(bubble);
        }
        void OnBubbleUnlock(IBubble bubble) {
            m_bubblesScheduledToPop.Remove(bubble);
        }

        /// <summary>
        /// Pop handlers on the board run before the cell is removed, so they still see the popped
        /// bubble in place. The bubble then leaves both tracking sets and is pooled only when its
        /// PopEndEvent fires.
        /// </summary>
        protected virtual void OnBubblePopped(IBubble bubble) {
            var cells = this.Board.cells;
            foreach (IBubble cell in cells) {
                var handleBubblePop = cell as IHandleBubblePop;
                if (handleBubblePop != null) {
                    handleBubblePop.OnBubblePopped(bubble);
                }
            }
            // Logs when the popped bubble's cell on its layer is already empty; removal still
            // proceeds.
            if (this.Board.GetCell(bubble.col, bubble.row, bubble.layer) == null) {
                Debug.LogError("hmm:" + bubble.gameObject.name + " type: " + bubble.GetType());
            }
            this.Board.RemoveCell(bubble.col, bubble.row, bubble.layer);
            m_bubblesScheduledToPop.Remove(bubble);
            if (m_bubblesDropping.Contains(bubble)) {
                m_bubblesDropping.Remove(bubble);
            }
            // Pooling waits for the end of the pop, so the bubble's GameObject stays active until
            // then.
            bubble.PopEndEvent += OnBubblePopEnded;
        }

        void OnBubblePopEnded(IBubble bubble) {
            bubble.PopEndEvent -= OnBubblePopEnded;
            var cells = this.Board.cells;
            foreach (IBubble cell in cells) {
                var handleBubblePop = cell as IHandleBubblePop;
                if (handleBubblePop != null) {
                    handleBubblePop.OnBubblePopEnded(bubble);
                }
            }
            PoolManager.PoolObject(bubble.gameObject);
        }

        /// <summary>
        /// The cell is freed at once, but the bubble stays in the dropping set and keeps
        /// BubblesAreDropping true until DropEndEvent pools it.
        /// </summary>
        protected virtual void OnBubbleDropped(IBubble bubble) {
            this.Board.RemoveCell(bubble.col, bubble.row, bubble.layer);
            if (m_bubblesScheduledToPop.Contains(bubble)) {
                m_bubblesScheduledToPop.Remove(bubble);
            }
            m_bubblesDropping.Add(bubble);
            bubble.DropEndEvent += OnBubbleDropEnded;
        }
        void OnBubbleDropEnded(IBubble bubble) {
            bubble.DropEndEvent -= OnBubbleDropEnded;
            m_bubblesDropping.Remove(bubble);
            PoolManager.PoolObject(bubble.gameObject);
        }

        /// <summary>
        /// Chooses the landing cell, lets board bubbles veto the landing, places the bubble,
        /// notifies neighbours before and after activation, jiggles nearby bubbles, and finally
        /// tells IHandleBubbleLanded bubbles and the bubble managers.
        /// </summary>
        protected virtual void OnBubbleLauncherFinishedThrow(IBubble thrownBubble, IBubble hitBubble) {
            VectorHex closestFreeCellIndex;

            // A colour-clear booster that struck a bubble takes the struck bubble's own, occupied
            // cell instead of the nearest free one.
            if (thrownBubble is Lannodex.ColorClearBoosterBubble && hitBubble != null) {
                closestFreeCellIndex = Board.GetIndexFromWorldPoint(hitBubble.gameObject.transform.position);
            }
            else {
                bool foundAvailableIndex = this.Board.GetNearestAvailableIndexFromWorldPoint(thrownBubble.gameObject.transform.position, out closestFreeCellIndex);
                // If no free cell is found, the cell under the thrown bubble is used, and any
                // layer-0 bubble there is popped; landing then continues at that index.
                if (!foundAvailableIndex) {
                    closestFreeCellIndex = this.Board.GetIndexFromWorldPoint(thrownBubble.gameObject.transform.position);
                    var existingBubble = this.Board.GetCell(closestFreeCellIndex, 0);

                    if (existingBubble == null) {
                        LogIt.Error(this, "Something went wrong. Couldn't find available index on the board but there was no existingBubble found either.");
                    }
                    else {
                        LogIt.Error(this, "Something went wrong. Couldn't find available index on the board so popping the blocking bubble.");
                        existingBubble.Pop();
                    }
                }
            }
            // The first handler that returns false stops the scan, and the thrown bubble pops
            // instead of being placed.
            var allCell = this.Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);
            bool landBubble = true;

            for (int i = 0; i < allCell; i++) {
                var bubble = PreAllocatedBubbleCache[i];
                var handler = bubble as IHandleInterruptBubbleLanding;
                if (handler != null) {
                    landBubble = handler.OnInterruptBubbleLanding(thrownBubble, closestFreeCellIndex);
                    if (!landBubble) {
                        //If any of the bubbles on board interrupted the landing then stop because we're gonna pop the bubble!
                        break;
                    }
                }
            }

            if (!landBubble) {
                //At least one bubble should have chosen to pop the thrownBubble instead of with the normal landing sequence.
                thrownBubble.Pop();
                return;
            }

            this.Board.SetCell(closestFreeCellIndex, thrownBubble, thrownBubble.layer);
            // The landing position is read back from the bubble after SetCell and is used for both
            // neighbour passes and as the jiggle origin.
            VectorHex targetIndex = thrownBubble.Position;
            //Get the neighbors of the place where we landed the bubble
            VectorHex.GetNeighborsNonAlloc(targetIndex, m_tempNeighborArray);

            //Allow some bubbles on board that are neighbors of the landing position to collect some data on the landed bubble before it's activated
            foreach (VectorHex neighbour in m_tempNeighborArray) {
                // Neighbours off the grid, such as those past an edge column or above row 0, are
                // skipped.
                if (!this.Board.IsValidGridPosition(neighbour)) {
                    continue;
                }
                // Refills the shared cache with the bubbles at this neighbour cell; count bounds
                // the valid entries.
                int count = this.Board.GetCellsNonAlloc(ref PreAllocatedBubbleCache, neighbour);
                for (int i = 0; i < count; i++) {
                    IBubble bubbleOnBoard = PreAllocatedBubbleCache[i];
                    var handler = bubbleOnBoard as IHandleBubbleTouchBeforeActivation;
                    if (handler != null) {
                        handler.OnBubbleTouchBeforeActivation(thrownBubble);
                    }
                }
            }

            // A before-activation handler may already have popped, dropped or scheduled the
            // bubble, in which case activation is skipped.
            if (!thrownBubble.isPopped && !thrownBubble.isDropped && !thrownBubble.isScheduledToPop) {
                thrownBubble.Activate();
            }

            // Reuses the neighbour positions computed before activation.
            foreach (VectorHex neighbour in m_tempNeighborArray) {
                if (!this.Board.IsValidGridPosition(neighbour)) {
                    continue;
                }
                int count = this.Board.GetCellsNonAlloc(ref PreAllocatedBubbleCache, neighbour);
                for (int i = 0; i < count; i++) {
                    IBubble bubbleOnBoard = PreAllocatedBubbleCache[i];
                    var handler = bubbleOnBoard as IHandleBubbleTouchAfterActivation;
                    if (handler != null) {
                        handler.OnBubbleTouchAfterActivation(thrownBubble);
                    }
                }
            }


            // Called after activation, so bubbles that activation popped, dropped or scheduled are
            // left out of the jiggle.
            IBubble[] bubblesToJiggle = GetBubblesToJiggle(thrownBubble.col, thrownBubble.row);
            foreach (IBubble bubble in bubblesToJiggle) {
                StartCoroutine(Jiggle(bubble, targetIndex));
            }

            // The cell list is fetched again because activation and the touch handlers may have
            // changed the board.
            allCell = Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);
            for (int i = 0; i < allCell; i++) {
                IBubble bubble = PreAllocatedBubbleCache[i];
                var handler = bubble as IHandleBubbleLanded;
                if (handler != null) {
                    handler.OnBubbleLanded(thrownBubble);
                }
            }
            foreach (var bubbleManager in m_bubbleManagerCollection) {
                bubbleManager.OnBubbleLandedOnBoard(thrownBubble, hitBubble, this.Board);
            }
        }

        /// <summary>
        /// Collects up to two rings of live bubbles around the origin. The first set holds each
        /// valid neighbour cell containing at least one bubble that is not popped, dropped or
        /// scheduled, so empty cells do not extend the search. Neighbours of those cells, other
        /// than the origin, add their live bubbles too. The HashSet removes bubbles reached twice.
        /// This overwrites m_tempNeighborArray.
        /// </summary>
        protected virtual IBubble[] GetBubblesToJiggle(int originCol, int originRow) {
            var touchedBubbles = new HashSet<IBubble>();
            VectorHex originIndex = VectorHex.FromColumnRowCoordinates(originCol, originRow);
            if (m_tempNeighborArray == null || m_tempNeighborArray.Length != 6) {
                LogIt.Error(this, "neighborIndices should have Length 6");
                m_tempNeighborArray = new VectorHex[6];
            }
            VectorHex.GetNeighborsNonAlloc(originIndex, m_tempNeighborArray);
            //Find the immediate neigbors of the origin bubble which are not neighbors of each other
            HashSet<VectorHex> firstLayerNeighborsNotNeighborsOfEachother = new HashSet<VectorHex>();
            foreach (VectorHex neighbour in m_tempNeighborArray) {
                if (!Board.IsValidGridPosition(neighbour)) {
                    continue;
                }
                List<IBubble> cells = Board.GetCells(neighbour);
                foreach (IBubble cell in cells) {
                    if (!cell.isScheduledToPop && !cell.isPopped && !cell.isDropped) {
                        touchedBubbles.Add(cell);
                        // Stores a copy, so the set does not share entries with the array that the
                        // next loop refills.
                        firstLayerNeighborsNotNeighborsOfEachother.Add(new VectorHex(neighbour));
                    }
                }
            }
            //Add the immediate neigbors of the immediate neigbors of the origin bubble
            foreach (VectorHex neighbour in firstLayerNeighborsNotNeighborsOfEachother) {
                VectorHex.GetNeighborsNonAlloc(neighbour, m_tempNeighborArray);
                foreach (VectorHex secondLayerNeighbour in m_tempNeighborArray) {
                    if (!Board.IsValidGridPosition(secondLayerNeighbour)) {
                        continue;
                    }
                    if (secondLayerNeighbour.col == originCol && secondLayerNeighbour.row == originRow) {
                        continue;
                    }
                    List<IBubble> cells = Board.GetCells(secondLayerNeighbour);
                    foreach (IBubble cell in cells) {
                        if (!cell.isScheduledToPop && !cell.isPopped && !cell.isDropped) {
                            touchedBubbles.Add(cell);
                        }
                    }
                }
            }
            return touchedBubbles.ToArray();
        }

        /// <summary>
        /// Pushes the bubble away from the landing cell by 15% of a cell diameter, for example 0.15
        /// units when cellRadius is 0.5. Each frame it then lerps back toward its grid position by
        /// deltaTime * 5 of the remaining gap, about 8% at 60 fps, until the squared gap is under
        /// 1e-5 (about 0.0032 units). At that point it snaps into place. It stops early if the
        /// bubble pops, drops or is scheduled to pop.
        /// </summary>
        IEnumerator Jiggle(IBubble bumpedBubble, VectorHex thrownLandingPosition) {
            ++m_jigglingBubbles;
            if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop) {
                --m_jigglingBubbles;
                yield break;
            }
            var landingWorldPosition = this.Board.GetWorldPosition(thrownLandingPosition);
            var bumpDirection = landingWorldPosition - (Vector2)bumpedBubble.gameObject.transform.position;
            bumpDirection = bumpDirection.normalized * this.Board.cellRadius * 2f * .15f;
            bumpedBubble.gameObject.transform.position -= (Vector3)bumpDirection;
            float distanceFromTargetSqr;
            do {
                yield return null;
                if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop) {
                    --m_jigglingBubbles;
                    yield break;
                }
                // The target is recomputed every frame, so the bubble follows its grid cell if its
                // Position changes during the jiggle.
                var target = (Vector3)(this.Board.GetWorldPosition(bumpedBubble.Position));
                target.z = bumpedBubble.gameObject.transform.position.z; //maintain original z value
                bumpedBubble.gameObject.transform.position = Vector3.Lerp(bumpedBubble.gameObject.transform.position, target, Time.deltaTime * 5f);
                distanceFromTargetSqr = (target - bumpedBubble.gameObject.transform.position).sqrMagnitude;
            } while (distanceFromTargetSqr >= 1e-05f);
            var finalTarget = (Vector3)(this.Board.GetWorldPosition(bumpedBubble.Position));
            bumpedBubble.gameObject.transform.position = finalTarget;
            --m_jigglingBubbles;
        }
        public void DropUnanchoredBubbles() {
            m_dropUnanchoredBubbles.Execute();
        }

        /// <summary>
        /// Drops every live bubble on the board, skipping empty slots and bubbles already popping,
        /// dropped or scheduled.
        /// </summary>
        public void DropAllBubbles() {
            IBubble[] cells = Board.cells;
            foreach (IBubble cell in cells) {
                if (cell != null && !cell.isScheduledToPop && !cell.isDropped && !cell.isPopped) {
                    cell.Drop();
                }
            }
        }

        public virtual bool IsGameWon() {
            // Won when the cheat flag is set or the board holds no bubbles.
            return m_isWinCheatActivated || Board.GetSize() == 0;
        }

        public virtual bool IsGameLost() {
            // Lost once the queue has no throws left, including when the count is negative.
            return ((BubbleQueue.bubbleCount <= 0));
        }

        public void Intro() {
            if (IntroEvent != null) {
                IntroEvent();
            }
        }

        /// <summary>
        /// Returns at once; the turn-start work finishes later in the coroutine, so callers should
        /// listen for TurnStartEvent.
        /// </summary>
        public void StartTurn() {
            StartCoroutine(StartTurnRoutine());
        }

        protected virtual IEnumerator StartTurnSequence() {
            yield break;
        }

        /// <summary>
        /// The overridable sequence runs to completion first. Then the turn is counted,
        /// IHandleTurnStart bubbles react, unanchored bubbles drop, and the event fires last.
        /// </summary>
        IEnumerator StartTurnRoutine() {
            yield return StartCoroutine(StartTurnSequence());
            TurnCount++;
            var cells = this.Board.cells;
            foreach (IBubble cell in cells) {
                var handleTurnStartBubble = cell as IHandleTurnStart;
                if (handleTurnStartBubble != null) {
                    handleTurnStartBubble.OnTurnStart();
                }
            }
            DropUnanchoredBubbles();
            if (TurnStartEvent != null) {
                TurnStartEvent();
            }
        }

        public void EndTurn() {
            StartCoroutine(EndTurnRoutine());
        }

        protected virtual IEnumerator EndTurnSequence() {
            yield break;
        }

        /// <summary>
        /// Same order as the start of a turn: sequence, IHandleTurnEnd bubbles, dropping unanchored
        /// bubbles, then the event.
        /// </summary>
        IEnumerator EndTurnRoutine() {
            yield return StartCoroutine(EndTurnSequence());
            var cells = this.Board.cells;
            foreach (IBubble cell in cells) {
                var handleTurnEndBubble = cell as IHandleTurnEnd;
                if (handleTurnEndBubble != null) {
                    handleTurnEndBubble.OnTurnEnd();
                }
            }
            DropUnanchoredBubbles();
            if (TurnEndEvent != null) {
                TurnEndEvent();
            }
        }

        /// <summary>
        /// WinEventStart fires synchronously, before the firework sequence starts.
        /// </summary>
        public void Win() {
            if (WinEventStart != null) {
                WinEventStart();
            }
            StartCoroutine(WinRoutine());
        }

        /// <summary>
        /// Launches one firework per remaining throw. Each launch lowers the queue count, and each
        /// launched bubble is pooled when its pop ends. The coroutine waits one frame and then
        /// keeps yielding until the launcher stops playing.
        /// </summary>
        protected virtual IEnumerator WinSequence() {
            FireworkLauncher.BubbleLaunchedEvent += OnFireworkBubbleLaunched;
            FireworkLauncher.BubblePopEndedEvent += OnLaunchedBubblePopEnded;

            FireworkLauncher.StartBubbleFireworks(BubbleQueue.bubbleCount);

            yield return null;
            while (FireworkLauncher.isPlaying) {
                yield return null;
            }
        }

        void OnFireworkBubbleLaunched(IBubble launchedBubble) {
            --BubbleQueue.bubbleCount;
        }

        static void OnLaunchedBubblePopEnded(IBubble launchedBubble) {
            PoolManager.PoolObject(launchedBubble.gameObject);
        }

        IEnumerator WinRoutine() {
            yield return StartCoroutine(WinSequence());
            // GameIsOver is set only after the win sequence finishes.
            GameIsOver = true;
            if (GameOverEvent != null) {
                GameOverEvent(true);
            }
        }

        public void Lose() {
            StartCoroutine(LoseRoutine());
        }

        protected virtual IEnumerator LoseSequence() {
            yield break;
        }

        IEnumerator LoseRoutine() {
            yield return StartCoroutine(LoseSequence());
            GameIsOver = true;
            if (GameOverEvent != null) {
                GameOverEvent(false);
            }
        }

        public void SecondChance() {
            StartCoroutine(SecondChanceRoutine());
        }

        /// <summary>
        /// Refills throws from the SECOND_CHANCE_BUBBLES_GIVEN constant, or 5 if the lookup fails.
        /// The queue is then filled up to the smaller of its size and that count: with size 3, a
        /// count of 5 and 1 bubble already queued, two bubbles are generated. A failed generation
        /// ends the loop so it cannot spin forever. Two frames pass after Reposition before the
        /// routine reports back.
        /// </summary>
        IEnumerator SecondChanceSequence()
        {
            int bubblesGiven;
            if (GameConstants.TryGetInt("SECOND_CHANCE_BUBBLES_GIVEN", out bubblesGiven))
            {
                BubbleQueue.bubbleCount = bubblesGiven;
            }
            else
            {
                LogIt.Error("BubbleShooter", "Failed to get SecondChanceBubblesGiven");
                BubbleQueue.bubbleCount = 5;
            }

            while (BubbleQueue.bubbles.Length < BubbleQueue.size && BubbleQueue.bubbles.Length < BubbleQueue.bubbleCount ) {
                var generated = BubbleQueue.GenerateNextBubble();
                if (!generated) {
                    Debug.LogError("There was a problem generating all the bubbles needed for the second chance!");
                    break;
                }
            }
            BubbleQueue.Reposition();
            yield return null;
            yield return null;
        }

        IEnumerator SecondChanceRoutine() {
            yield return StartCoroutine(SecondChanceSequence());
            // Clears the game-over flag before raising SecondChanceEvent, so listeners see the
            // game as running again.
            GameIsOver = false;
            DispatchSecondChance();
        }

        /// <summary>
        /// Pausing has no effect while input is already off, and in that case a later Resume
        /// returns early because Paused stays false.
        /// </summary>
        public void Pause() {
            if (!InputEnabled || Paused)
                return;
            Paused = true;
            InputEnabled = false;
        }

        /// <summary>
        /// Resume re-enables input before clearing Paused.
        /// </summary>
        public void Resume() {
            if (!Paused)
                return;
            InputEnabled = true;
            Paused = false;
        }

        BubbleManagerCollection m_bubbleManagerCollection;

        /// <summary>
        /// Every bubble manager gets a per-frame update with the current board.
        /// </summary>
        protected virtual void Update() {
            foreach (IBubbleManager bubbleManager in m_bubbleManagerCollection) {
                bubbleManager.OnUpdate(Board);
            }
        }
        protected void OnDestroy() {
            UnBind();
        }

        /// <summary>
        /// Stops at the first anchor bubble found. With any anchor the first row is 0; otherwise it
        /// is the board's first occupied row.
        /// </summary>
        void UpdateFirstRowIndex() {
            bool hasAnchors = false;
            int cellCount = this.Board.GetAllCellsNonAlloc(ref PreAllocatedBubbleCache);
            for (int i = 0; i < cellCount; i++) {
                IBubble bubble = PreAllocatedBubbleCache[i];
                if (!bubble.isAnchor) {
                    continue;
                }
                hasAnchors = true;
                break;
            }
            FirstRowIndex = hasAnchors ? 0 : this.Board.firstOccupiedRow;
        }

        /// <summary>
        /// Moves the ceiling to the local y of column 0 in FirstRowIndex. It then picks a texture
        /// offset from the sign test on that y and from the parity of the occupied row span, which
        /// is measured from the board's own first occupied row. For example, rows 2 to 10 give a
        /// span of 9, which is odd; with y = 1, the else branch applies and gives (0.06, -0.04).
        /// </summary>
        void UpdateCeilingPosition() {
            var firstOccupiedRow = this.FirstRowIndex;
            var zeroCol = VectorHex.FromColumnRowCoordinates(0, firstOccupiedRow);
            float yPos = this.Board.GetLocalPosition(zeroCol).y;
            var localPosition = this.Board.ceiling.localPosition;
            localPosition.y = yPos;
            this.Board.ceiling.localPosition = localPosition;
            var firstRowIndex = this.Board.firstOccupiedRow;
            var cellCount = this.Board.lastOccupiedRow - firstRowIndex + 1;
            // True only when yPos is below about -0.5.
            if (yPos + 0.5f < Single.Epsilon) {
                this.Board.ceiling.GetComponentInChildren<Renderer>().material.mainTextureOffset = cellCount % 2 != 0 ? new Vector2(-0.45f, -0.04f) : new Vector2(0.54f, -0.04f);
            }
            else {
                this.Board.ceiling.GetComponentInChildren<Renderer>().material.mainTextureOffset = cellCount % 2 == 0 ? new Vector2(-0.46f, -0.04f) : new Vector2(0.06f, -0.04f);
            }
        }
    }
}
