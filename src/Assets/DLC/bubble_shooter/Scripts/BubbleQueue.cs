namespace QuameVio.BubbleShooter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class BubbleQueue : MonoBehaviour
    {
        // Events

        public event Action<IBubble> BubbleAddedEvent;
        public event Action<int, bool> BubbleCountChangeEvent;
        public event Action BubbleSwapEvent;

        // IBubble Info

        private HashSet<int> m_swappableBubbleTypesSet;
        public BubbleDatabase bubbleDatabase;
        [SerializeField] private UnityEngine.Transform[] m_queueBubbleSpawnPoints;
        [SerializeField] public int[] m_swappableBubbleTypes = new int[] { 1 }; // Keep this public or it won't show up in inspector
        public Transform newBubbleSpawnPoint;
        public Transform bubbleFireworkSpawnPoint;
        public Animator bubbleQueueAnimator;
        [SerializeField] private int m_bubbleCount = 0;
        private bool hasBeenLow = false;

        public AudioClip swapSfx;

        public int normalBubbleType = 1;

        public string swapParameter = "swap";
        public string newBubbleParameter = "newBubble";
        public string idleParameter = "idle";


        public IBoard board
        {
            get;
            set;
        }

        public bool isAnimating
        {
            get;
            private set;
        }

        public bool isBubbleInfinite { get; set; }

        public bool swappingLocked
        {
            get { return InputLocker.IsLocked(InputLocker.Inputs.SWAP); }
        }

        public bool swappingEnabled { get; set; }

        private Dictionary<BubbleColorMask, int> m_unpickedBubbleTracker; // This is a Dictionary of key == colors and value == number of times that color has not been generated

        private Dictionary<BubbleColorMask, int> unpickedBubbleTracker
        {
            // Created on first use so that GetNextColor works even before Init.
            get
            {
                if (m_unpickedBubbleTracker == null)
                    m_unpickedBubbleTracker = new Dictionary<BubbleColorMask, int>();
                return m_unpickedBubbleTracker;
            }
        }

        public IBubble[] bubbles
        {
            // Returns a copy, so callers cannot reorder the queue through it.
            get { return this.bubbleQueue.ToArray(); }
        }

        public int bubbleCount
        {
            get { return this.m_bubbleCount; }
            set
            {
                int prevValue = this.m_bubbleCount;
                this.m_bubbleCount = value;
                // The Tick animation and the event only fire when the value actually changes and
                // someone is subscribed.
                if (prevValue != this.m_bubbleCount && this.BubbleCountChangeEvent != null)
                {
                    if (this.bubbleQueueAnimator)
                        this.bubbleQueueAnimator.SetTrigger("Tick");

                    // hasBeenLow is passed before it is updated, so the first drop to 5 or less
                    // reports false and every later change reports true. Example: 6 to 5 sends (5,
                    // false), then 5 to 4 sends (4, true). Nothing in this class resets the flag.
                    this.BubbleCountChangeEvent(this.m_bubbleCount, this.hasBeenLow);

                    if (!this.hasBeenLow && this.m_bubbleCount <= 5)
                    {
                        this.hasBeenLow = true;
                    }
                }
            }
        }

        /// <summary>
        /// How many bubbles has the queue produced since the level started.
        /// </summary>
        public int bubblesGenerated { get; private set; }

        /// <summary>
        /// The next bubble in the queue.
        /// </summary>
        public IBubble activeBubble
        {
            // Returns null when the queue is empty or Init has not run.
            get
            {
                if (this.bubbleQueue == null || this.bubbleQueue.Count <= 0)
                    return null;
                return this.bubbleQueue[0];
            }
        }

        public int size { get; private set; }

        #region Public Methods

        public void Init(IBoard board)
        {
            // Every Init starts from the default size of 2 with an empty queue and an empty color
            // history.
            this.size = BubbleQueue.defaultQueueSize;
            this.board = board;
            this.bubbleQueue = new List<IBubble>();
            this.collider2d = GetComponent<BoxCollider2D>();
            this.bubblesGenerated = 0;
            this.swappingEnabled = true;
            this.m_recentColors = new List<BubbleColorMask>();
            this.m_swappableBubbleTypesSet = new HashSet<int>();

            // The inspector array is copied once. Later edits have no effect until Init runs
            // again.
            foreach (int i in this.m_swappableBubbleTypes)
            {
                this.m_swappableBubbleTypesSet.Add(i);
            }

            if (this.bubbleQueueRootTransform == null)
                this.bubbleQueueRootTransform = this.transform;
        }

        private void Update()
        {
            // The keyboard swap skips the collider checks, but Swap still applies its own guards.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                this.Swap();
                return;
            }

            if (Camera.main)
            {
                // We're trying to support multi-touch mouse emulation while trying not to swap unnecessarily
                // Basically, we want to mimic the Input.GetMouseButtonDown event only being called once
                //   while a finger is held down, because that's what users are accustomed to. However,
                //   pressing and holding 1 finger down without letting it go will still register even if a second
                //   finger makes contact with the screen.
                if (Input.mousePresent)
                {
                    // On press over the swap collider the swap is armed. While the button is held
                    // it is checked again every frame, and moving off the collider disarms it for
                    // the rest of that press. Release over the collider swaps. GetMouseButton is
                    // false on the release frame, so the release branch is reachable.
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Mouse begins being held down, we want to store the object it's being held over
                        didTouchSwapColliderOnTouchStart = false;

                        Vector3 position = Input.mousePosition;
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        foreach (RaycastHit2D hit in hits)
                        {
                            if (hit.collider == this.collider2d)
                            {
                                didTouchSwapColliderOnTouchStart = true;
                                return;
                            }
                        }
                    }
                    else if (didTouchSwapColliderOnTouchStart && Input.GetMouseButton(0))
                    {
                        // Mouse is held down, we're going to keep checking the object it was previously touching to make
                        //   sure it's still being held down/over.
                        // This allows us to drag around and still trigger Swap containing object on Input.GetMouseButtonUp
                        didTouchSwapColliderOnTouchStart = false;

                        Vector3 position = Input.mousePosition;
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        foreach (RaycastHit2D hit in hits)
                        {
                            if (hit.collider == this.collider2d)
                            {
                                didTouchSwapColliderOnTouchStart = true;
                                return;
                            }
                        }
                    }
                    else if (didTouchSwapColliderOnTouchStart && Input.GetMouseButtonUp(0))
                    {
                        // If the left mouse button is released, we're going to grab that object our mouse was over
                        //   at the location we lifted off and check to see if the object we started on matches 
                        //   the object at the old location.
                        // That way we don't have to constantly check all objects being touched
                        Vector3 position = Input.mousePosition;
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        foreach (RaycastHit2D hit in hits)
                        {
                            if (hit.collider == this.collider2d)
                            {
                                this.Swap();
                                didTouchSwapColliderOnTouchStart = false;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Stationary touches leave the armed state as it is. Any return exits Update,
                    // so later touches in the same frame are not looked at.
                    for (int i = 0; i < Input.touchCount; i++)
                    {
                        Touch input = Input.GetTouch(i);
                        if (input.phase == TouchPhase.Began)
                        {
                            // The touch began, we want to store the object it's being held over
                            didTouchSwapColliderOnTouchStart = false;

                            Vector3 position = input.position;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            foreach (RaycastHit2D hit in hits)
                            {
                                if (hit.collider == this.collider2d)
                                {
                                    didTouchSwapColliderOnTouchStart = true;
                                    return;
                                }
                            }
                        }
                        else if (didTouchSwapColliderOnTouchStart && input.phase == TouchPhase.Moved)
                        {
                            // Touch is moving, we're going to keep checking the object it was previously touching to make
                            //   sure it's still being held over.
                            // This allows us to drag around and still trigger Swap when the touch ends
                            didTouchSwapColliderOnTouchStart = false;

                            Vector3 position = input.position;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            foreach (RaycastHit2D hit in hits)
                            {
                                if (hit.collider == this.collider2d)
                                {
                                    didTouchSwapColliderOnTouchStart = true;
                                    return;
                                }
                            }
                        }
                        else if (didTouchSwapColliderOnTouchStart && input.phase == TouchPhase.Ended)
                        {
                            // When our touch lifts off from the screen, we're going to grab that object our touch was over
                            //   at the location we lifted off and check to see if the object we started on matches 
                            //   the object at the old location.
                            // That way we don't have to constantly check all objects being touched
                            Vector3 position = input.position;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            foreach (RaycastHit2D hit in hits)
                            {
                                if (hit.collider == this.collider2d)
                                {
                                    this.Swap();
                                    didTouchSwapColliderOnTouchStart = false;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only logs when the count is not zero. The size is always restored to the default.
        /// </summary>
        internal void Finish()
        {
            if (this.bubbleCount != 0)
            {
                LogIt.Error("BubbleQueue", "bubbleCount was not zero on Finish.");
            }
            this.size = BubbleQueue.defaultQueueSize;
        }

        public void Extend()
        {
            Debug.Log("Bubble Queue is extending from " + size + " to " + extendedQueueSize);
            size = extendedQueueSize;

            // Fills up to the new size of 4. A failed generation is logged and the loop still
            // continues.
            int num = size - bubbleQueue.Count;
            for (int i = 0; i < num; i++)
            {
                bool success = GenerateNextBubble();
                if (!success)
                {
                    Debug.LogError("Why isn't this working?");
                }
            }

            Reposition();
        }

        public void SetStartingBubbles(BubbleColorMask[] colors)
        {
            this.startingBubbles = colors;
        }

        public void SetStartingBubbles(List<BubbleColorMask> colors)
        {
            SetStartingBubbles (colors.ToArray());
        }

		/// <summary>
		/// Replaces every weight set earlier. None entries are ignored. If a color appears twice,
		/// the last weight wins.
		/// </summary>
		public void SetBubbleWeights(ColorWeightPair[] colorWeightPairs)
        {
            bubbleWeights = new Dictionary<BubbleColorMask, float>();
            foreach (var colorWeightPair in colorWeightPairs)
            {
				if (colorWeightPair.color == BubbleColorMask.None)
                {
                    continue;
                }

                bubbleWeights[colorWeightPair.color] = colorWeightPair.weight;
            }
        }

        public void Reposition()
        {
            Transform[] spawnPoints = this.GetSpawnPoints();

            for (int i = 0; i < this.bubbleQueue.Count && i < spawnPoints.Length; i++)
            {
                IBubble bubble = this.bubbleQueue[i];
                // With a null spawn point the bubble stays where it is and is not activated.
                if (spawnPoints[i] == null)
                {
                    LogIt.Warn(this, "Skipping spawnPoint[" + i + "]");
                    continue;
                }

                this.MatchPosRotScale(bubble, spawnPoints[i]);
                bubble.gameObject.SetActive(true);
            }

            //disable bubbles that shouldn't be visible
            for (int i = spawnPoints.Length; i < this.bubbleQueue.Count; ++i)
            {
                // Queued bubbles beyond the available spawn points are hidden, not removed.
                IBubble bubble = this.bubbleQueue[i];
                bubble.gameObject.SetActive(false);
            }
        }

        private void MatchPosRotScale(IBubble bubble, Transform transform)
        {
            if (transform == null)
            {
                LogIt.Error(this, "Cannot match to a null transform");
                return;
            }

            if (bubble == null || bubble.gameObject == null || bubble.gameObject.transform == null)
            {
                LogIt.Error(this, "missing bubble transform");
                return;
            }

            bubble.gameObject.transform.position = transform.position;
            bubble.gameObject.transform.rotation = transform.rotation;

            //have to do something pretty awkward to scale
            Transform bubbleParentBeforeChange = bubble.gameObject.transform.parent;
            // Setting Transform.parent keeps the world transform. Borrowing the spawn point's
            // parent puts localScale in the same space as the spawn point, and restoring the
            // parent keeps the resulting world scale.
            bubble.gameObject.transform.parent = transform.parent;
            bubble.gameObject.transform.localScale = transform.localScale;
            bubble.gameObject.transform.parent = bubbleParentBeforeChange;
        }

        private Transform[] GetSpawnPoints()
        {
            // Null entries are logged but kept, so array indexes still line up with queue
            // positions.
            int count = Mathf.Min(this.size, m_queueBubbleSpawnPoints.Length);
            Transform[] spawn_points = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                if (this.m_queueBubbleSpawnPoints[i] == null)
                {
                    LogIt.Error(this, "m_queueBubbleSpawnPoints[" + i + "] is null");
                }
                spawn_points[i] = this.m_queueBubbleSpawnPoints[i];
            }
            return spawn_points;
        }

        public void RemoveBubble(IBubble bubble)
        {
            // A bubble that is not in the queue is left alone and not pooled.
            if (bubbleQueue.Contains(bubble))
            {
                bubbleQueue.Remove(bubble);
                PoolManager.PoolObject(bubble.gameObject);
            }
        }

        /// <summary>
        /// Only colored bubbles whose color has left the board are recolored, and they are changed
        /// in place. This goes through GetNextColor, so the tracker and bubblesGenerated advance,
        /// but ValidateColor is not run.
        /// </summary>
        public void ReplaceInvalidBubblesOnQueue()
        {
            BubbleColorMask colorsOnBoard = board.GetBubbleColorsOnBoard();
            for (int i = 0; i < bubbleQueue.Count; ++i)
            {
                IBubble bubble = bubbleQueue[i];
                if (bubble.bubbleColorMask.HasColor())
                {
                    if (!colorsOnBoard.IsColor(bubble.bubbleColorMask))
                    {
                        bubbleQueue[i].bubbleColorMask = GetNextColor(colorsOnBoard);
                        var renderers = bubbleQueue[i].gameObject.GetComponentsInChildren<Renderer>();
                        foreach (var renderer in renderers)
                        {
                            renderer.sortingLayerName = "BubbleQueueMiddle";
                        }
                    }
                }
            }
        }

        public void ReplaceActiveBubble(IBubble bubble)
        {
            this.ReplaceBubbleInQueue(bubble, 0);
        }

        public IBubble ReplaceActiveBubble(int bubbleType)
        {
            IBubble newBubble = this.GetBubble(bubbleType);

            var renderers = newBubble.gameObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.sortingLayerName = "BubbleQueueMiddle";
            }

            this.ReplaceBubbleInQueue(newBubble, 0);
            return newBubble;
        }

        /// <summary>
        /// The index must already be in range. The new bubble takes the parent, local pose and
        /// layer of the bubble it replaces. The old bubble is read first and pooled only after
        /// that.
        /// </summary>
        public void ReplaceBubbleInQueue(IBubble bubble, int index)
        {
            bubble.gameObject.transform.SetParent(this.bubbleQueue[index].gameObject.transform.parent);
            bubble.gameObject.transform.localPosition = this.bubbleQueue[index].gameObject.transform.localPosition;
            bubble.gameObject.transform.localRotation = this.bubbleQueue[index].gameObject.transform.localRotation;
            bubble.gameObject.transform.localScale = this.bubbleQueue[index].gameObject.transform.localScale;
            bubble.gameObject.layer = this.bubbleQueue[index].gameObject.layer;
            PoolManager.PoolObject(this.bubbleQueue[index].gameObject);
            this.bubbleQueue[index] = bubble;
        }

        public void InsertBubbleInQueue(IBubble bubble)
        {
            // The new bubble goes to the front and becomes the active bubble. bubbleCount is
            // unchanged, and the queue can grow past size.
            this.bubbleQueue.Insert(0, bubble);
            if (this.BubbleAddedEvent != null)
            {
                this.BubbleAddedEvent(bubble);
            }            
        }

        public IBubble InsertBubbleInQueue(int bubbleType)
        {
            IBubble bubble = GetBubble(bubbleType);
            bubble.gameObject.layer = (int)LayerMaskConfig.Bubble;
            this.InsertBubbleInQueue(bubble);
            return bubble;
        }

        public bool GenerateNextBubble()
        {
            bool bGenerated = false;

            // A full queue never grows here. The result is true only when fewer than size bubbles,
            // counted from the front, are active; otherwise it is false.
            if (bubbleQueue.Count >= this.size)
            {
                int numActiveBubbles = 0;
                for (int index = 0; index < bubbleQueue.Count; ++index)
                {
                    if (!bubbleQueue[index].gameObject.activeInHierarchy)
                    {
                        break;
                    }
                    ++numActiveBubbles;
                }

                if (numActiveBubbles < size)
                {
                    // If the queue is large enough, we don't need to generate a new bubble 
                    bGenerated = true;
                }
                else
                {
                    bGenerated = false;
                }
            }
            else if ((bubbleCount - bubbleQueue.Count > 0) || isBubbleInfinite)
            {
                // bubbleCount still includes queued bubbles, since Dequeue is what decrements it.
                // Example: with bubbleCount 3 and 3 already queued, nothing is generated. An
                // infinite queue skips this limit.
                IBubble bubble = null;
                BubbleColorMask colorsOnBoard = board.GetBubbleColorsOnBoard();
                bool success = false;
                // An empty board falls back to the level's colors so a bubble can still be made.
                if (colorsOnBoard == BubbleColorMask.None)
                {
                    success = GenerateNewBubble(board.levelBubbleColors, out bubble);
                }
                else
                {
                    success = GenerateNewBubble(colorsOnBoard, out bubble);
                }
                if (success == true)
                {
                    bubbleQueue.Add(bubble);
                    if (this.BubbleAddedEvent != null)
                    {
                        this.BubbleAddedEvent(bubble);
                    }
                }
                bGenerated = success;
            }
            else
            {
                Debug.LogWarning("BubbleQueue.GenerateNextBubble failed because there are not enough bubbles in the level to add to the queue.");
            }
            return bGenerated;
        }

        public bool PlayNextBubbleSequence()
        {
            if (!isAnimating)
            {
                StartCoroutine(NextBubbleSequence());
                return true;
            }
            
            return false;
        }

        IEnumerator NextBubbleSequence()
        {
            isAnimating = true;

            // Parent the bubbles under the next spawn points
            for (int i = 0; i < size; ++i)
            {
                if (bubbleQueue.Count > i && bubbleQueue[i] != null)
                {
                    bool isNextBubble = (i == (size - 1));
                    // Each bubble moves to the next spawn point, and the last slot moves to
                    // newBubbleSpawnPoint. This needs m_queueBubbleSpawnPoints to hold at least
                    // size entries.
                    Transform bubbleSpawnPoint = isNextBubble ? newBubbleSpawnPoint : m_queueBubbleSpawnPoints[i + 1];
                    Transform bubbleTransform = bubbleQueue[i].gameObject.transform;
                    bubbleTransform.parent = bubbleSpawnPoint;
                    bubbleTransform.localPosition = Vector3.zero;
                    bubbleTransform.localScale = Vector3.one;
                    bubbleQueue[i].gameObject.SetActive(true);
                }
            }

            // The trigger name includes the size, for example "newBubble2" or "newBubble4".
            string animationName = newBubbleParameter + size;
            bubbleQueueAnimator.SetTrigger(animationName);
            // Evaluating the animator here applies the trigger before the state is first read by
            // the wait loop.
            bubbleQueueAnimator.Update(0);
            AnimatorStateInfo currentState = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);
            while (currentState.normalizedTime < 1.0f)
            {
                currentState = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);
                yield return null;
            }
            
            // Return bubbles to parent object
            for (int i = 0; i < size; ++i)
            {
                if (bubbleQueue.Count > i && bubbleQueue[i] != null)
                {
                    // Bubbles return to this.transform here, whereas SwapSequence returns them to
                    // bubbleQueueRootTransform.
                    bubbleQueue[i].gameObject.transform.parent = this.transform;
                }
            }
            
            isAnimating = false;

            bubbleQueueAnimator.SetTrigger(idleParameter);

            yield return new WaitForEndOfFrame();

            // The trigger is cleared a frame later so an unconsumed trigger cannot start the
            // animation again later.
            bubbleQueueAnimator.ResetTrigger(animationName);
        }

        /// <summary>
        /// A None pool yields false and a null bubble. Otherwise a normalBubbleType bubble is
        /// always produced.
        /// </summary>
        public bool GenerateNewBubble(BubbleColorMask colorPool, out IBubble bubble)
        {
            if ((int)colorPool == 0) // none color
            {
                bubble = null;
                return false;
            }
            BubbleColorMask color = this.GetNextColor(colorPool);
            this.ValidateColor(color);


            IBubble newBubble = GetBubble(normalBubbleType);
            newBubble.bubbleColorMask = color;
            newBubble.gameObject.layer = (int)LayerMaskConfig.Bubble;

            bubble = newBubble;
            return true;
        }

        #endregion

        #region Non-Interface Methods

        private void ValidateColor(BubbleColorMask bubbleColor)
        {
            // GenerateNewBubble calls GetNextColor before this, so bubblesGenerated already counts
            // the current bubble. Only colors picked after the starting bubbles run out are
            // recorded. Example: with 3 starting bubbles, the fourth bubble brings
            // bubblesGenerated to 4, which is more than 3, so it is the first one recorded.
            bool hasStartingBubbles = this.startingBubbles != null && !(this.bubblesGenerated > this.startingBubbles.Length);
            if (!hasStartingBubbles)
                this.m_recentColors.Add(bubbleColor);

            // Keeps the window at most turnsConsecutiveColorNotAllowed (3) entries long by
            // dropping the oldest.
            if (m_recentColors.Count > BubbleQueue.turnsConsecutiveColorNotAllowed)
                this.m_recentColors.RemoveAt(0);

            // The check only runs once the window is full. This method only logs; it never changes
            // the color that was generated.
            if (m_recentColors.Count >= BubbleQueue.turnsConsecutiveColorNotAllowed)
            {
                // If all recent colors are the same color, THIS COULD BE BAD, so let's do some checka
                BubbleColorMask target = m_recentColors[0];
                int i = 1;
                for (; i < m_recentColors.Count; ++i)
                {
                    if (m_recentColors[i] != target)
                        return; // All colors are not the same, must be ok
                }

                // But, if all the bubbles on the board are the color we're generating, then this is OK!
                BubbleColorMask bubbleColorOnBoard = this.board.GetBubbleColorsOnBoard();
                // A run of one color is accepted when the board is empty or holds only that color,
                // because nothing else could be generated.
                if (bubbleColorOnBoard == BubbleColorMask.None || bubbleColorOnBoard == target)
                    return;

                // Otherwise, this is bad and we shouldn't get to this point
                LogIt.Error("BubbleQueue", "We experienced the same color " + bubbleColor + " " + BubbleQueue.turnsConsecutiveColorNotAllowed + " times which should not be allowed! previousColorGenerated: " + this.previousColorGenerated + ", previousPreviousColorGenerated: " + this.previousPreviousColorGenerated + ", colorsOnBoard: " + bubbleColorOnBoard);
            }
        }

        private BubbleColorMask GetNextColor(BubbleColorMask colorPool)
        {
            BubbleColorMask color;

            // subsetColorPool is the pool of colors we'll either be generating from
            //   or that we restrict our generation to, depending on the circumstance
            BubbleColorMask subsetColorPool = colorPool;

            // A scripted starting color is used only when the current pool contains it and it is
            // not None. Otherwise this slot falls through to a random pick.
            if (this.startingBubbles != null &&
                this.startingBubbles.Length > this.bubblesGenerated && subsetColorPool.IsColor(this.startingBubbles[this.bubblesGenerated]) &&
                this.startingBubbles[this.bubblesGenerated] != BubbleColorMask.None)
            {
                // If we're trying to set the bubble color to something specified by the STARTING BUBBLES,
                //   we'll attempt to check that the STARTING BUBBLES value generated is in the color we're generating from
                color = this.startingBubbles[this.bubblesGenerated];
            }
            else
            {
                // If the subsetColorPool is the same color as the previous 2 colors generated, we don't want to give the same color as those
                // so we just remove the previous 2 colors from the subsetColorPool list of things we can generate from
                if (subsetColorPool.GetLength() > 1 && this.previousColorGenerated == this.previousPreviousColorGenerated)
                    subsetColorPool = subsetColorPool.RemoveColor(this.previousColorGenerated);

                // Collects colors that have missed 7 or more generations in a row. Colors with no
                // tracker entry yet are never forced.
                BubbleColorMask colorsNotRepresented = 0;
                foreach (BubbleColorMask pickedColor in subsetColorPool.GetEnumerable())
                {
                    // Skip colors that are not tracked yet
                    if (!this.unpickedBubbleTracker.ContainsKey(pickedColor))
                        continue;
                    // Otherwise, see if it hasn't been picked in more than 6 turns.
                    if (this.unpickedBubbleTracker[pickedColor] >= 7)
                        colorsNotRepresented |= pickedColor;
                }
                if (colorsNotRepresented.GetLength() > 0)
                {
                    // Randomly pick not represented color -- we do this so we at least get a variety of bubbles to generate after waiting 7 turns for a bubble 
                    //   to appear in the queue
                    color = this.GetRandomColor(colorsNotRepresented);
                    this.unpickedBubbleTracker[color] = 0;
                }
                else
                {
                    // Randomly pick color
                    color = this.GetRandomColor(subsetColorPool);
                }
            }

            // GetRandomColor returns None when no weighted color is in the pool. An empty subset
            // then falls back to the level's colors, and a single-color subset is used as it
            // stands.
            if (color == BubbleColorMask.None)
            {
                if (subsetColorPool == BubbleColorMask.None)
                    color = this.GetRandomColor(this.board.levelBubbleColors);
                else
                {
                    // Highly unlikely this is ever going to be the case since we removed the most recent colors 
                    // from our search pool, but just in case
                    color = subsetColorPool.IsSingleColor() ? subsetColorPool : GetRandomColor(subsetColorPool);
                }
            }

            // Track most recent colors so we know which colors haven't been generated in a while
            foreach (BubbleColorMask setColor in colorPool.GetEnumerable())
            {
                // Counters advance over the full colorPool, not subsetColorPool, so a color
                // removed above still counts a miss. Example: pool red|blue|green with red picked
                // gives red 0, blue +1, green +1. A color seen for the first time is added at 0
                // and then raised to 1.
                if (setColor == color)
                {
                    unpickedBubbleTracker[setColor] = 0;
                    continue;
                }

                if (!unpickedBubbleTracker.ContainsKey(setColor))
                {
                    unpickedBubbleTracker.Add(setColor, 0);
                }
                unpickedBubbleTracker[setColor] += 1;
            }

            // These two drive the rule above that drops a color that was picked twice in a row.
            // Scripted starting colors shift this history too.
            previousPreviousColorGenerated = previousColorGenerated;
            previousColorGenerated = color;
            // This advances on every call, including recolors from ReplaceInvalidBubblesOnQueue,
            // and it is also the index into startingBubbles. A starting color that is not in the
            // pool is skipped, not deferred.
            ++bubblesGenerated;
            return color;
        }

        /// <summary>
        /// Picks by weight. Only colors that have an entry in bubbleWeights and are in colorPool
        /// can come out. Example: red 1 and blue 3 give a total of 4; a roll below 1 picks red,
        /// anything else picks blue. With no candidates the result is None.
        /// </summary>
        private BubbleColorMask GetRandomColor(BubbleColorMask colorPool)
        {
            BubbleColorMask newColor = BubbleColorMask.None;
            List<ColorWeight> colorsAllowed = new List<ColorWeight>();
            foreach (var bubbleWeightPair in bubbleWeights)
            {
                BubbleColorMask color = bubbleWeightPair.Key;
                float weight = bubbleWeightPair.Value;
                if (colorPool.IsColor(color))
                {
                    colorsAllowed.Add(new ColorWeight(color, weight));
                }
            }

            {
                // Each loop pass subtracts the weight just skipped, so the roll is compared
                // against one color's slice at a time.
                float totalWeight = 0.0f;
                for (int i = 0; i < colorsAllowed.Count; ++i)
                {
                    totalWeight += colorsAllowed[i].weight;
                }

                float random = UnityEngine.Random.Range(0, totalWeight);

                for (int i = 0; i < colorsAllowed.Count; ++i)
                {
                    if (random < colorsAllowed[i].weight)
                    {
                        ColorWeight colorWeight = colorsAllowed[i];
                        newColor = colorWeight.color;
                        break;
                    }
                    else
                    {
                        random -= colorsAllowed[i].weight;
                    }
                }
            }
            return newColor;
        }

        /// <summary>
        /// The guards run in this order: pointer over UI, locks, queue length, bubble type, then a
        /// running animation. A rejected call plays no sound and fires no event.
        /// </summary>
        private bool Swap()
        {
            if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                return false; // Touch is over UI element, no swap
            if (this.swappingLocked || !this.swappingEnabled)
                return false;

            int NUM_OFFSET_BUBBLES = 0; // Determines how many bubbles at the end of the queue will not be able to swap
            // In both sizes the count check below needs at least 2 queued bubbles. With size 2 and
            // offset 0 it rejects a count of 1 or less, and with size 4 and offset 2 it also
            // rejects a count of 1 or less.
            if (this.size == BubbleQueue.extendedQueueSize)
                NUM_OFFSET_BUBBLES = 2; // We want to prevent the second rightmost bubble from being able to swap.

            // If there are not enough bubbles to swap, exit
            if (this.bubbleQueue.Count <= (this.size - NUM_OFFSET_BUBBLES - 1))
                return false;

            // If we're trying to swap with something we can't swap with, do nothing 
            if (!m_swappableBubbleTypesSet.Contains(this.activeBubble.bubbleType))
                return false;

            if (!isAnimating)
            {
                if (swapSfx)
                {
                    AudioManager.instance.PlaySoundEffect(swapSfx);
                }

                StartCoroutine(SwapSequence());
                // BubbleSwapEvent fires when the animation starts, before the queue order has
                // changed.
                if (this.BubbleSwapEvent != null)
                {
                    this.BubbleSwapEvent();
                }
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// isAnimating stays true until the very end, so Swap and PlayNextBubbleSequence are
        /// refused until the reorder is finished.
        /// </summary>
        IEnumerator SwapSequence()
        {
            isAnimating = true;

            // Parent the bubbles under their spawn points
            int count = Mathf.Min(bubbleQueue.Count, size);
            for (int i = 0; i < count; ++i)
            {
                Transform bubbleTransform = bubbleQueue[i].gameObject.transform;
                bubbleTransform.parent = m_queueBubbleSpawnPoints[i];
                bubbleTransform.localPosition = Vector3.zero;
                bubbleTransform.localRotation = Quaternion.identity;
                bubbleTransform.localScale = Vector3.one;
                bubbleQueue[i].gameObject.SetActive(true);
            }

            // The trigger name depends on how many bubbles are shown, for example "swap2" or
            // "swap4", so the animator needs a state for each count.
            bubbleQueueAnimator.SetTrigger(swapParameter + count);

            AnimatorStateInfo currentState;
            // The loop yields before reading the state so the trigger has been processed. It keeps
            // waiting while a transition is still in progress.
            do
            {
                // We need to wait one more frame after the animator returns to its idle 
                // state in order to account for animation events still being executed.
                yield return null;
                currentState = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);
            }
            while (currentState.normalizedTime < 1.0f || bubbleQueueAnimator.IsInTransition(0));

            yield return new WaitForEndOfFrame();

            // Return bubbles to parent object
            for (int i = 0; i < count; ++i)
            {
                // Bubbles are reparented before the list is rotated. Indexes still match the spawn
                // points they were placed under.
                bubbleQueue[i].gameObject.transform.parent = this.bubbleQueueRootTransform;
            }

            // Swap queue order
            IBubble temp = bubbleQueue[0];
            // Rotates the shown bubbles left: the active bubble goes to the last shown slot.
            // Example: [A, B, C] becomes [B, C, A]. Bubbles past count are not moved.
            for (int i = 0; i < count; ++i)
            {
                if (i < (count - 1))
                {
                    bubbleQueue[i] = bubbleQueue[i + 1];
                }
                else
                {
                    bubbleQueue[i] = temp;
                }
            }

            bubbleQueueAnimator.SetTrigger(idleParameter);

            yield return new WaitForEndOfFrame();

            bubbleQueueAnimator.ResetTrigger(idleParameter);

            isAnimating = false;
        }


        public IBubble Dequeue()
        {
            // This throws on an empty queue. The caller takes ownership of the returned bubble; it
            // is not pooled here. The decrement below fires the count event.
            IBubble ret = this.bubbleQueue[0];
            this.bubbleQueue.RemoveAt(0);
            this.bubbleCount--;
            return ret;
        }

        /// <summary>
        /// Pools every queued bubble but leaves bubbleCount unchanged.
        /// </summary>
        public void ClearQueue()
        {
            foreach (var bubble in bubbleQueue)
            {
                PoolManager.PoolObject(bubble.gameObject);
            }
            bubbleQueue.Clear();
        }

        public Vector3 GetPositionOfSpawnPoint(int queueCount = 0)
        {
            // An index past the spawn points logs an error and returns the zero vector.
            if (queueCount < this.m_queueBubbleSpawnPoints.Length)
            {
                return this.m_queueBubbleSpawnPoints[queueCount].position;
            }
            else
            {
                LogIt.Error(this, "Why are you asking to get spawn point position of queue number which does not exist. Queue number: " + queueCount);
                return Vector3.zero;
            }            
        }

        /// <summary>
        /// The instance comes from the pool, so board and type are assigned on every fetch.
        /// </summary>
        private IBubble GetBubble(int bubbleType)
        {
            GameObject instance = PoolManager.GetInstance(this.bubbleDatabase.GetBubblePrefab(bubbleType));
            IBubble bubble = instance.GetComponent<IBubble>();
            bubble.board = board;
            bubble.bubbleType = bubbleType;
            return bubble;
        }

        #endregion

        /// <summary>
        /// This is both the length of the recent-color window and the run length that gets logged.
        /// </summary>
        private const int turnsConsecutiveColorNotAllowed = 3;
        private const int extendedQueueSize = 4;
        private const int defaultQueueSize = 2;

        private bool didTouchSwapColliderOnTouchStart;
        private List<BubbleColorMask> m_recentColors;
        private Dictionary<BubbleColorMask, float> bubbleWeights;
        private List<IBubble> bubbleQueue;
        private BubbleColorMask[] startingBubbles;
        private BubbleColorMask previousColorGenerated;
        private BubbleColorMask previousPreviousColorGenerated;
        private Collider2D collider2d;
        [SerializeField] private Transform bubbleQueueRootTransform;
    }
}
