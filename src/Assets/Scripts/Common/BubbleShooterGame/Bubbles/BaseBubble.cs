/*
 * Base component for a board bubble. It tracks the bubble's lifecycle (scheduled to pop, popped,
 * dropped), raises an event at each stage, plays a pooled pop effect, makes dropped bubbles fall
 * under physics, saves and loads selected properties by reflection, and hides renderers while off
 * screen. OnSpawn resets all per-use state and runs from Awake and on pool reuse. SchedulePop
 * drives a countdown coroutine that may call Activate and then Pop; Pop runs the pop animation and
 * then PopEndEvent, while Drop runs a physics fall, the same animation, and then DropEndEvent. The
 * isPopped and isDropped flags make repeated Pop and SchedulePop calls return early, the lock
 * count gates isPoppable, and the HUD and manager caches are static and shared by every bubble.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// SelectionBase makes a click on child art in the Unity scene view select this object rather
    /// than the child.
    /// </summary>
    [SelectionBase]
    public abstract class BaseBubble : MonoBehaviour, IBubble, IPoolable, IHandleOnOffScreen, IGridCell, ISaveable
    {
        /// <summary>
        /// Raised inside Pop after isPopped is set and before the pop animation coroutine starts.
        /// </summary>
        public event Action<IBubble> PopEvent;
        /// <summary>
        /// Raised only on the first scheduling; later SchedulePop calls that merge delays do not
        /// raise it again.
        /// </summary>
        public event Action<IBubble> PopScheduledEvent;
        /// <summary>
        /// Raised only through LockBoard, and UnlockEvent only through UnlockBoard; both are called
        /// by derived classes.
        /// </summary>
        public event Action<IBubble> LockEvent;
        public event Action<IBubble> UnlockEvent;
        /// <summary>
        /// Raised by Drop just before the fall coroutine starts.
        /// </summary>
        public event Action<IBubble> DropEvent;
        /// <summary>
        /// Raised after the pop animation coroutine has finished.
        /// </summary>
        public event Action<IBubble> PopEndEvent;
        /// <summary>
        /// Raised after the fall and pop animation, and only if the object is still active at that
        /// point.
        /// </summary>
        public event Action<IBubble> DropEndEvent;
        public event Action<IBubble> ActivateEvent;

        #region Board Properties
        public IBoard board { get; set; }
        /// <summary>
        /// Static, so one cached instance is shared by all bubbles of every subclass.
        /// </summary>
        protected static SuperMeterHud s_superMeterHud;
        protected static Lannodex.SuperManager s_superManager;

        /// <summary>
        /// Looks up the object on first use. Unity's bool test treats a destroyed object as false,
        /// so the lookup repeats after the cached object is destroyed.
        /// </summary>
        protected static SuperMeterHud superMeterHud
        {
            get
            {
                if (!s_superMeterHud)
                {
                    s_superMeterHud = GameObject.FindObjectOfType<SuperMeterHud>();
                }
                return s_superMeterHud;
            }
        }

        protected static Lannodex.SuperManager superManager
        {
            get
            {
                if (!s_superManager)
                {
                    s_superManager = GameObject.FindObjectOfType<Lannodex.SuperManager>();
                }
                return s_superManager;
            }
        }

        [BitMask(typeof(BubbleColorMask))]
        [SerializeField]
        protected BubbleColorMask m_bubbleColorMask;
        public virtual BubbleColorMask bubbleColorMask
        {
            get { return m_bubbleColorMask; }
            set { m_bubbleColorMask = value; }
        }

        public int bubbleType { get; set;}

        [SerializeField]
        protected bool m_isAnchor;
        public virtual bool isAnchor
        {
            get { return m_isAnchor; }
            set { m_isAnchor = value; }
        }

        /// <summary>
        /// True while the lock count is zero or below. It turns false after any AddLock that is not
        /// balanced by a RemoveLock.
        /// </summary>
        public virtual bool isPoppable
        {
            get { return m_lockCount <= 0; }
        }

        /// <summary>
        /// Shared counter across all subclasses. OnSpawn takes its current value and increments it,
        /// so the first spawn gets id 0 and leaves lastId at 1, and a bubble reused from the pool
        /// gets a fresh id.
        /// </summary>
        private static int lastId = 0;
        public int id { get; private set; }
        public int row { get; set; }
        public int col { get; set; }
        /// <summary>
        /// Computed from col and row on each read; the setter only copies the two coordinates back.
        /// </summary>
        public VectorHex Position
        {
            get { return VectorHex.FromColumnRowCoordinates(col, row); }
            set { row = value.row; col = value.col; }
        }
        public virtual int layer { get; protected set; }
        #endregion

        #region BaseBubble Properties
        protected PopCondition m_wasPoppedBy;
        public PopCondition wasPoppedBy
        {
            get { return m_wasPoppedBy; }
            set { m_wasPoppedBy = value; }
        }

        [SerializeField]
        private bool m_isChainable;
        public bool isChainable
        {
            get { return m_isChainable;}
            set { m_isChainable = value;}
        }
        
        private bool m_isScheduledToPop;
        public bool isScheduledToPop
        {
            get
            {
                return m_isScheduledToPop;
            }
            // Setting this to false also stops any running countdown coroutine. Pop, Drop and
            // OnSpawn rely on this to cancel a pending scheduled pop.
            private set
            {
                m_isScheduledToPop = value;
                if (!m_isScheduledToPop && timerCoroutine != null)
                {
                    StopCoroutine(timerCoroutine);
                    timerCoroutine = null;
                }
            }
        }

        public bool isPopped { get; private set; }

        public bool isDropped { get; private set; }

        private Collider2D m_collider2d;
        /// <summary>
        /// Fetched lazily and cached. OnSpawn and PopAnimationSequence toggle it through this
        /// property.
        /// </summary>
        public Collider2D collider2d
        {
            get
            {
                if (m_collider2d == null && gameObject != null)
                {
                    m_collider2d = GetComponent<Collider2D>();
                }
                return m_collider2d;
            }
        }
        
        /// <summary>
        /// Should not include any state. Particle effects fine.
        /// </summary>
        [SerializeField]
        protected GameObject popEffectPrefab;
        public virtual int popScore { get { return m_popScore; } }
        /// <summary>
        /// When set, this prefab is used instead of popEffectPrefab for the pop effect. OnDespawn
        /// clears it.
        /// </summary>
        public GameObject OverridePopEffectPrefab { get; set; }
        public Transform artPlacement;
        public GameObject bubbleArt { get; protected set; }

        /// <summary>
        /// Range for the random torque applied when the bubble starts to drop.
        /// </summary>
        [SerializeField]
        protected float minTorque, maxTorque;

        public GameObject prefab { get; set; }
        
        public AudioClip popSfx;

        #endregion

        #region Unity Methods
        /// <summary>
        /// Runs the same reset on a freshly instantiated bubble that a pooled bubble gets on reuse.
        /// </summary>
        void Awake()
        {
            OnSpawn();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Schedules a pop within the given time.
        /// </summary>
        /// <param name="delay">Delay.</param>
        /// <param name="activateUponPop">If set to <c>true</c> activate upon pop.</param>
        public virtual void SchedulePop(float delay = 0f, bool activateUponPop = false)
        {
            // A bubble that has already popped or dropped ignores further scheduling.
            if (isPopped || isDropped)
            {
                return;
            }

            // Merges with the pending pop: the shorter delay wins and activation is OR-ed. The
            // start time stays the one from the first call. Example: scheduled at t=1 with 0.5,
            // then called at t=1.1 with 0.2 and true, it activates and pops at t=1.2.
            if (isScheduledToPop)
            {
                m_schedulePopDelay = Mathf.Min(delay, m_schedulePopDelay);
                m_activateUponPop = (activateUponPop || m_activateUponPop);
            }
            else
            {
                isScheduledToPop = true;
                m_schedulePopDelay = delay;
                m_activateUponPop = activateUponPop;
                // Unity runs the coroutine synchronously up to its first yield. With a delay of 0,
                // Activate and Pop therefore run inside this call, before PopScheduledEvent is
                // dispatched.
                timerCoroutine = StartCoroutine(PopCountdownSequence());

                PopScheduledEvent.Dispatch(this);
            }
        }

        public virtual void Pop()
        {
            if (isPopped || isDropped)
            {
                return;
            }

            // Clearing the flag stops the countdown, so a direct Pop cancels any scheduled one.
            isScheduledToPop = false;
            // Set before PopEvent so handlers see the bubble as popped and any re-entrant Pop
            // returns early.
            isPopped = true;

            PopEvent.Dispatch(this);
            PopSequence();
        }

        /// <summary>
        /// Clears isDropped so a falling bubble can still pop. A bubble that has already popped
        /// still returns early inside Pop.
        /// </summary>
        public virtual void PopIgnoreDrop()
        {
            isDropped = false;
            Pop();
        }

        /// <summary>
        /// Called only from PopAnimationSequence, and only when the bubble is on screen and a pop
        /// effect prefab exists.
        /// </summary>
        protected void PlayPopSfx()
        {
            if (popSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(popSfx);
            }
        }

        public virtual void Drop()
        {
            // Cancels any scheduled pop and marks the bubble dropped, so later Pop and SchedulePop
            // calls return early unless PopIgnoreDrop is used.
            isScheduledToPop = false;
            isDropped = true;

            DropEvent.Dispatch(this);
            StartCoroutine(DropSequenceRoutine());
        }

        /// <summary>
        /// Bubble activation event which indicates the time when the powerup inside it activates. This can differ to
        /// Pop() in which cases the difference in time needs to be handled in the client.
        /// </summary>
        public virtual void Activate()
        {
            DispatchActivateEvent();
        }

        /// <summary>
        /// Lets overrides of Activate raise the event at a time of their choosing.
        /// </summary>
        protected void DispatchActivateEvent()
        {
            ActivateEvent.Dispatch(this);
        }

        /// <summary>
        /// Returns a dictionary of all the values needed to serialize this bubble. The keys and properties names
        /// are dictionary coverage. Refer to the ISaveable interface for more info.
        /// </summary>
        /// <returns>Dictionary keys are keys for serialization. Dictionary values are property names. </returns>
        public virtual Dictionary<string, object> GetSaveData()
        {
            var saveData = new Dictionary<string, object>();
            var keyAndPropertyNameMapping = KeyAndPropertyNameMapping();
            // Each save key's value is read from the property named in the mapping. The base
            // mapping yields {"col": col, "row": row}.
            foreach (var mapping in keyAndPropertyNameMapping)
            {
                var saveKey = mapping.Key;
                if (!keyAndPropertyNameMapping.ContainsKey(saveKey))
                {
                    this.Error("Cannot find key: " + saveKey);
                    continue;
                }

                var propertyName = mapping.Value;
                var propertyValue = PropertyHelper.GetPropertyValue(this, propertyName);
                saveData.Add(saveKey, propertyValue);
            }

            return saveData;
        }


        /// <summary>
        /// Loads the given saveData in the object. In most cases you will want to load before you call the OnSpawn(),
        /// some variables like the positioning of the bubble might get altered during OnSpawn. Refer to the ISaveable
        /// interface for more documentation.
        /// </summary>
        /// <param name="saveData">Dictionary should have the same keys as those in the KeyAndPropertyNameMapping</param>
        public virtual void Load(Dictionary<string, object> saveData)
        {
            if (saveData == null)
            {
                this.Error("Cannot load a null saveData");
                return;
            }

            var keyAndPropertyNameMapping = KeyAndPropertyNameMapping();
            // Keys missing from the mapping are skipped, and mapped keys missing from saveData
            // leave their property unchanged. The property is looked up by name on the runtime
            // type and is skipped when not found.
            foreach (var pair in saveData)
            {
                var key = pair.Key;
                var value = pair.Value;
                if (!keyAndPropertyNameMapping.ContainsKey(key))
                {
                    continue;
                }

                var propertyName = keyAndPropertyNameMapping[key];
                var pi = GetType().GetProperty(propertyName);
                if (pi != null)
                {
                    var propertyType = pi.PropertyType;
                    // Enums are built from the stored underlying value with Enum.ToObject. Other
                    // types go through Convert.ChangeType, so a stored long 3 loads into an int
                    // property as 3.
                    if (propertyType.IsEnum)
                    {
                        var enumValue = Enum.ToObject(propertyType, value);
                        pi.SetValue(this, enumValue, null);
                    }
                    else
                    {
                        pi.SetValue(this, Convert.ChangeType(value, propertyType), null);
                    }
                }
            }
        }

        /// <summary>
        /// Lock prevents the bubble from being polled (isPoppable), this is done in cases where a bubble
        /// is being consumed by a bigger bubble (eg: the giant bubble).
        /// </summary>
        public void AddLock()
        {
            // Locks stack. Two AddLock calls followed by one RemoveLock leave the count at 1, and
            // the bubble is still not poppable.
            m_lockCount++;
        }

        public void RemoveLock()
        {
            // A count below zero is logged but kept; isPoppable stays true because it tests for <=
            // 0.
            m_lockCount--;
            if (m_lockCount < 0)
            {
                this.Error("m_lock = " + m_lockCount + ". That doesn't seem right.");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Maps save keys to property names. Subclasses override this to add keys. Names come from
        /// property expressions, so renaming col or row keeps the mapping valid while the string
        /// keys stay fixed.
        /// </summary>
        protected virtual Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            var mapping = new Dictionary<string, string>();
            mapping.Add("col", PropertyHelper<BaseBubble>.GetProperty(x => x.col).Name);
            mapping.Add("row", PropertyHelper<BaseBubble>.GetProperty(x => x.row).Name);
            return mapping;
        }
        #endregion

        #region Private helper methods

        IEnumerator PopCountdownSequence()
        {
            // The start time is fixed when the coroutine begins, but the delay is re-read every
            // frame, so a shorter delay merged in later takes effect on the running timer.
            m_schedulePopStartTime = Time.time;
            while (Time.time < m_schedulePopStartTime + m_schedulePopDelay)
            {
                yield return null;
            }

            if (m_activateUponPop)
            {
                Activate();
            }

            // Activate handlers may have popped the bubble already.
            if (!isPopped)
            {
                Pop();
            }
        }

        protected virtual IEnumerator DropSequenceRoutine()
        {
            // StartCoroutine cannot run on an inactive object.
            if (!gameObject.activeInHierarchy)
            {
                this.Error("Cannot start DropSequenceRoutine on an inactive gameObject");
                yield break;
            }
            gameObject.layer = 10;
            // A fresh Rigidbody2D makes the bubble fall under gravity. It is destroyed again
            // before the pop effect plays.
            var rigidbody2d = gameObject.AddComponent<Rigidbody2D>();
            if (rigidbody2d == null)
            {
                this.Error("Unexpected null rigidbody2d");
                yield break;
            }
            rigidbody2d.isKinematic = false;
            rigidbody2d.gravityScale = 1;

            // Random push within the configured ranges; with the defaults, x is in [-100, 100] and
            // y is in [-50, 50].
            rigidbody2d.AddForce(Vector2.right * UnityEngine.Random.Range(minHorizontalForce, maxHorizontalForce) +
                Vector2.up * UnityEngine.Random.Range(minVerticalForce, maxVerticalForce));
            var torqueForce = UnityEngine.Random.Range(minTorque, maxTorque);
            rigidbody2d.AddTorque(torqueForce);
            
            // The fall ends after a random duration between minDropDuration and maxDropDuration
            // (both default to 1.5 s, so a fixed 1.5 s). Otherwise it ends once world Y reaches
            // popOnYPosition (default -3.5).
            if (popOnTimer)
            {
                float elapsedTime = 0f;
                var dropDuration = UnityEngine.Random.Range(minDropDuration, maxDropDuration);
                while (elapsedTime < dropDuration)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                    // If the object is deactivated mid-fall, the routine stops without playing the
                    // effect or raising DropEndEvent.
                    if (!gameObject.activeInHierarchy)
                    {
                        this.Error("Unexpected destroy during DropSequenceRoutine");
                        yield break;
                    }
                }
            }
            else
            {
                while (gameObject.transform.position.y > popOnYPosition)
                {
                    yield return null;
                    if (!gameObject.activeInHierarchy)
                    {
                        this.Error("Unexpected destroy during DropSequenceRoutine");
                        yield break;
                    }
                }
            }
            
            // Removing the body stops the physics motion before the effect is attached at the
            // bubble's position.
            Destroy(rigidbody2d);
            yield return StartCoroutine(PopAnimationSequence());
            
            if (!gameObject.activeInHierarchy)
            {
                this.Error("Unexpected destroy at the end of the DropSequenceRoutine");
                yield break;
            }
            
            DispatchDropEndEvent();
        }

        private void PopSequence()
        {
            StartCoroutine(PopSequenceRoutine());
        }

        /// <summary>
        /// PopEndEvent follows the animation, including when the animation exits early.
        /// </summary>
        protected virtual IEnumerator PopSequenceRoutine()
        {
            yield return StartCoroutine(PopAnimationSequence());
            DispatchPopEndEvent();
        }

        protected virtual IEnumerator PopAnimationSequence()
        {

            // Off screen or without an effect prefab, nothing happens: no sound plays, and the
            // collider and art are left as they are.
            if (!IsOnScreen(this))
            {
                yield break;
            }

            if (popEffectPrefab == null)
            {
                yield break;
            }

            PlayPopSfx();

            GameObject popEffectGameObject;
            if (OverridePopEffectPrefab != null)
            {
                popEffectGameObject = PoolManager.GetInstance(OverridePopEffectPrefab);
            }
            else
            {
                popEffectGameObject = PoolManager.GetInstance(popEffectPrefab);
            }

            ParticleSystem childParticleSystem = null;
            if (popEffectGameObject != null)
            {
                // The effect is pinned to the bubble's centre with unit scale and no rotation.
                popEffectGameObject.transform.SetParent(gameObject.transform);
                popEffectGameObject.transform.localPosition = Vector3.zero;
                popEffectGameObject.transform.localScale = Vector3.one;
                popEffectGameObject.transform.localRotation = Quaternion.identity;
                
                var popEffectPoolable = popEffectGameObject.GetComponent<IPopEffectPoolable>();
                if (popEffectPoolable != null)
                {
                    // Dropped takes priority over popped, and Unknown applies when neither flag is
                    // set. After PopIgnoreDrop, a bubble reports Pop.
                    var popOrDrop = isDropped ? Lannodex.SuperManager.PopOrDrop.Drop : 
                        (isPopped ? Lannodex.SuperManager.PopOrDrop.Pop : Lannodex.SuperManager.PopOrDrop.Unknown);
                    // The effect is aimed at the meter orb only when the manager allows filling
                    // and the HUD was found; otherwise its target is cleared with null.
                    var canFillSuperMeter = superManager.CanFillSuperMeter(this, popOrDrop);
                    if (canFillSuperMeter && superMeterHud != null)
                    {
                        popEffectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
                    }
                    else
                    {
                        popEffectPoolable.InitTarget(null);
                    }
                }

                // row and col stay -1 from OnSpawn until the bubble is placed. For a placed,
                // non-dropped bubble, the effect is moved under the board's container; assigning
                // parent keeps its world position.
                if (row != -1 && col != -1 && !isDropped)
                {
                    popEffectGameObject.transform.parent = board.bubbleContainer;
                }

                childParticleSystem = popEffectGameObject.GetComponentInChildren<ParticleSystem>();
                if (childParticleSystem != null)
                {
                    childParticleSystem.Play(true);
                }
            }

            // Disabling the collider and hiding the art make the bubble vanish and stop colliding
            // while the particles play.
            if (collider2d != null)
            {
                collider2d.enabled = false;
            }
            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }

            // Waits only while a particle system exists and is still playing.
            while (childParticleSystem != null && childParticleSystem.isPlaying)
            {
                yield return null;
                if (!gameObject.activeInHierarchy)
                {
                    yield break;
                }
            }

            PoolManager.PoolObject(popEffectGameObject);
        }

        private void DispatchPopEndEvent()
        {
            PopEndEvent.Dispatch(this);
        }

        protected void DispatchDropEndEvent()
        {
            DropEndEvent.Dispatch(this);
        }

        /// <summary>
        /// Invokes the event directly, and logs an error and returns when it has no subscribers.
        /// </summary>
        protected void LockBoard()
        {
            if (LockEvent == null)
            {
                this.Error("LockBoard has a null LockEvent");
                return;
            }
            LockEvent(this);
        }

        protected void UnlockBoard()
        {
            if (UnlockEvent == null)
            {
                this.Error("UnlockBoard has a null UnlockEvent");
                return;
            }
            UnlockEvent(this);
        }

        /// <summary>
        /// Sets the bubble's artwork.
        /// </summary>
        /// <param name="artPrefab">Art prefab. A null value means the default art prefab will be used..</param>
        protected virtual void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            // Re-enables ColoredBubble art renderers, which HandleOnScreenExit may have turned
            // off, so the art goes back to the pool visible.
            if (this is ColoredBubble && bubbleArt != null)
            {
                var renderers = bubbleArt.GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    if (renderer != null)
                    {
                        renderer.enabled = true;
                    }
                }
            }

            if (bubbleArt)
            {
                PoolManager.PoolObject(bubbleArt);
                bubbleArt = null;
            }

            // A null prefab only releases the current art.
            if (!artPrefab)
            {
                return;
            }

            bubbleArt = PoolManager.GetInstance(artPrefab);
            // Assigning parent keeps world position, so the local transform is reset afterwards.
            bubbleArt.gameObject.transform.parent = artPlacement;
            bubbleArt.gameObject.transform.localPosition = Vector3.zero;
            bubbleArt.gameObject.transform.localScale = Vector3.one;
            bubbleArt.gameObject.transform.localRotation = Quaternion.identity;
        }

        #endregion

        #region IPoolable implementation

        /// <summary>
        /// Resets all per-use state, whether called from Awake or on reuse from the pool.
        /// isScheduledToPop = false stops any leftover countdown, and the collider is re-enabled
        /// because PopAnimationSequence disables it.
        /// </summary>
        public virtual void OnSpawn()
        {
            board = null;
            m_activateUponPop = false;
            isScheduledToPop = false;
            isPopped = false;
            isDropped = false;
            m_lockCount = 0;
            row = -1;
            col = -1;
            if (collider2d != null)
            {
                collider2d.enabled = true;
            }
            id = lastId++;

            // Clearing these caches makes the next off-screen hide re-query the children, whose
            // art may have changed.
            renderers = null;
            animator = null;
        }

        /// <summary>
        /// Clears subscribers of the pop, schedule and drop events and returns the art to the pool
        /// through SetArt(null).
        /// </summary>
        public virtual void OnDespawn()
        {
            wasPoppedBy = default(PopCondition);

            PopEvent = null;
            PopScheduledEvent = null;
            PopEndEvent = null;
            DropEvent = null;
            DropEndEvent = null;

            SetArt(null, artPlacement);

            if (OverridePopEffectPrefab != null)
            {
                OverridePopEffectPrefab = null;
            }
        }

        [SerializeField]
        private int m_popScore = 25;

        [SerializeField]
        [Header("Dropping configurations")]
        [Space(10)]
        protected float minHorizontalForce = -100;

        [SerializeField]
        protected float maxHorizontalForce = 100;

        [SerializeField]
        protected float minVerticalForce = -50;

        [SerializeField]
        protected float maxVerticalForce = 50;

        /// <summary>
        /// Chooses between ending a drop on a timer and ending it at a world Y position.
        /// </summary>
        [SerializeField]
        [Space(10)]
        protected bool popOnTimer = true;

        [Header("If pop on timer is true, use these options")]
        [SerializeField]
        protected float minDropDuration = 1.5f;

        [SerializeField]
        protected float maxDropDuration = 1.5f;

        [Header("If pop on timer is false, use this option")]
        [SerializeField]
        protected float popOnYPosition = -3.5f;

        /// <summary>
        /// Exposed read-only as shouldPersistInPool.
        /// </summary>
        [SerializeField]
        private bool m_shouldPersistInPool = false;
        public bool shouldPersistInPool { get { return m_shouldPersistInPool; } }

        /// <summary>
        /// The running countdown from SchedulePop; cleared by the isScheduledToPop setter.
        /// </summary>
        private Coroutine timerCoroutine;

        protected int m_lockCount = 0;

        protected float m_schedulePopDelay;

        protected float m_schedulePopStartTime;

        protected bool m_activateUponPop;

        private Renderer[] renderers;
        private Animator animator;
        private bool? isVisibleOnScreen;
        private bool disableAnimatorOnHide = true;
        /// <summary>
        /// Holds only the renderers this code turned off, so HandleOnScreenEnter re-enables just
        /// those. Renderers disabled elsewhere stay off.
        /// </summary>
        private List<Renderer> m_hiddenRenderers;
        private Animator disabledAnimator;
        private float? m_topOfScreen;
        private float? m_bottomOfScreen;

        private List<Renderer> hiddenRenderers
        {
            get
            {
                if (m_hiddenRenderers == null)
                {
                    m_hiddenRenderers = new List<Renderer>();
                }
                return m_hiddenRenderers;
            }
        }

        /// <summary>
        /// Restores exactly what HandleOnScreenExit hid: the recorded renderers and the one
        /// animator it disabled.
        /// </summary>
        public virtual void HandleOnScreenEnter()
        {
            isVisibleOnScreen = true;

            foreach (var renderer in hiddenRenderers)
            {
                if (renderer)
                {
                    renderer.enabled = true;
                }
            }
            hiddenRenderers.Clear();

            if (disableAnimatorOnHide && disabledAnimator != null)
            {
                disabledAnimator.enabled = true;
                disabledAnimator = null;
            }
        }

        public virtual void HandleOnScreenExit()
        {
            isVisibleOnScreen = false;

            if (renderers == null)
            {
                // Includes renderers on inactive children. The array is cached until OnSpawn
                // clears it.
                renderers = GetComponentsInChildren<Renderer>(true);
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            foreach (var renderer in renderers)
            {
                if (!renderer)
                {
                    continue;
                }

                // Only renderers that are currently on get recorded and turned off.
                if (renderer.enabled)
                {
                    hiddenRenderers.Add(renderer);
                    renderer.enabled = false;
                }
            }

            // Only the first animator found among the children is paused.
            if (disableAnimatorOnHide && animator != null)
            {
                animator.enabled = false;
                disabledAnimator = animator;
            }
        }

        /// <summary>
        /// Computed from Camera.main once per bubble and then cached. Later changes to the camera
        /// or screen size are not picked up.
        /// </summary>
        private float topOfScreen
        {
            get
            {
                if (!m_topOfScreen.HasValue)
                {
                    // Screen point (0, Screen.height, 0) is converted to world space, and its Y is
                    // the world Y of the top edge.
                    m_topOfScreen = Camera.main.ScreenToWorldPoint(Vector3.up * Screen.height).y;
                }
                return m_topOfScreen.Value;
            }
        }

        private float bottomOfScreen
        {
            get
            {
                if (!m_bottomOfScreen.HasValue)
                {
                    // Vector3.zero * Screen.height is the zero vector, so this converts the screen
                    // origin and takes its world Y.
                    m_bottomOfScreen = Camera.main.ScreenToWorldPoint(Vector3.zero * Screen.height).y;
                }
                return m_bottomOfScreen.Value;
            }
        }

        /// <summary>
        /// Tests only the vertical position, strictly between the bottom and top edges. A handler
        /// that is not an IBubble counts as off screen.
        /// </summary>
        protected bool IsOnScreen(IHandleOnOffScreen handler)
        {
            var bubble = handler as IBubble;
            return bubble != null &&
                bubble.gameObject.transform.position.y < topOfScreen &&
                bubble.gameObject.transform.position.y > bottomOfScreen;
        }

        #endregion

        #region IBubble implementation

        /// <summary>
        /// Explicit interface implementations that expose the component's own GameObject.
        /// </summary>
        GameObject IBubble.gameObject
        {
            get
            {
                return gameObject;
            }
        }
        #endregion

        #region IPoolable implementation

        GameObject IPoolable.gameObject
        {
            get
            {
                return gameObject;
            }
        }
        #endregion
    }
}
