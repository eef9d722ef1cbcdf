/*
 * Super bubble that never settles on the board. Each physics step while active, it sweeps a circle
 * of the board's cell radius along the path moved since the last step. It pops the bubbles, covers
 * and launched bubbles it touches, each GameObject once. After its first hit it counts distance
 * traveled and ends past SUPER_DISTANCE, or when FinishedTrajectory is called; ending pops the
 * super.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;



namespace QuameVio.Lannodex
{
    public class BounceSuperBubble : BaseSuperBubble, IDontLandOnBoard, INotifyWhenShot
    {
        [SerializeField] private AudioClip m_launchSfx;
        

        
        public bool isDone { get; private set; }
        
        public void NotifyShot()
        {
            if (m_launchSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_launchSfx);
            }
        }

        private bool isOn { get; set; }
        private bool isColliding { get; set; }

        private Vector2 m_lastPos;
        private float m_totalDistance; //Distance accounts from when it hits first bubble on diagonal route
        private const float SUPER_DISTANCE = 6f; //best to match with Thrower script on input manager for player control
        /// <summary>
        /// Each mask selects one physics layer by bit position: layer 8 for board bubbles, 20 for
        /// covers and 0 for launched bubbles, matching the casts below.
        /// </summary>
        private const int BUBBLES_LAYER_MASK = 1 << 8;
        private const int COVERS_LAYER_MASK = 1 << 20;
        private const int LAUNCHED_BUBBLE_LAYER_MASK = 1 << 0;
        private RaycastHit2D[] m_results = new RaycastHit2D[5]; //should not more than 5 result in single frame for each circleCast

        /// <summary>
        /// GameObjects already handled since the last Activate, so an object still overlapped on
        /// later steps is not processed again.
        /// </summary>
        private HashSet<GameObject> m_hitBubbles = new HashSet<GameObject>();
        /// <summary>
        /// Base bubbles found under hit covers, which this super must not pop; replaced with a new
        /// list on each spawn, not on activation.
        /// </summary>
        private List<IBubble> m_excludedBubblesFromPopping = new List<IBubble>();


        public override void Activate()
        {
            AnnounceSuperActivated();
            base.Activate();
            isOn = true;
            isDone = false;
            isColliding = false;
            m_lastPos = transform.position;
            m_hitBubbles.Clear();
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            m_excludedBubblesFromPopping = new List<IBubble>();
            m_totalDistance = 0; //default
            isColliding = false;
            isDone = false;
            isOn = false;

        }

        /// <summary>
        /// Shared exit for the distance limit and FinishedTrajectory: stops sweeping, marks the
        /// super done and pops it.
        /// </summary>
        private void End()
        {
            isOn = false;
            isDone = true;
            isColliding = false;
            Pop();

        }

        public void FinishedTrajectory()
        {
            End();
        }

        private void FixedUpdate()
        {
            if (isOn)
            {
                //initialize
                Vector2 currPos = transform.position;
                // Sweeping from the previous to the current position covers the whole segment
                // moved this step, so fast motion does not skip over bubbles between steps.
                Vector2 travelDelta = currPos - m_lastPos;
                Vector2 travelDir = travelDelta.normalized ;
                float travelDistance = travelDelta.magnitude;
                
                //Bubble Layer
                int nResults = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, travelDir, m_results,
                    travelDistance, BUBBLES_LAYER_MASK);

                // CircleCastNonAlloc fills at most m_results.Length entries, so a sweep touching
                // more than five colliders on one layer reports only five.
                for (int i = 0; i < nResults && i < m_results.Length; i++)
                {
                    TryPopBubble(m_results[i].collider.gameObject);
                }

                //Cover Layer
                nResults = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, travelDir, m_results,
                    travelDistance, COVERS_LAYER_MASK);

                for (int i = 0; i < nResults && i < m_results.Length; i++)
                {
                    TryPopBubble(m_results[i].collider.gameObject);
                }

                //Launched Bubble Layer
                nResults = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, travelDir, m_results,
                    travelDistance, LAUNCHED_BUBBLE_LAYER_MASK);

                for (int i = 0; i < nResults && i < m_results.Length; i++)
                {
                    TryPopBubble(m_results[i].collider.gameObject);
                }

                m_lastPos = currPos; //we can re-use updated position instead of reading transform.position again

                //Distance calculations 
                if (isColliding)
                {
                    // Distance counts only after the first hit, including the step it happened in;
                    // at 0.5 units per step, 12 steps reach exactly 6 (not above SUPER_DISTANCE),
                    // so the 13th, at 6.5, ends it.
                    m_totalDistance += travelDistance;

                    if (m_totalDistance > SUPER_DISTANCE) //declare done
                    {
                        End();
                    }
                }
            }
        }
        private void OnEnable()
        {
            isColliding = false;
            isDone = false;
            isOn = false;
        }

        private void TryPopBubble(GameObject hitObject)
        {
            //Ignore NULL
            if (hitObject == null)
                return;

            //Ignore objects that were already hit
            if (m_hitBubbles.Contains(hitObject))
                return;

            //try to get bubble
            var neighbor = hitObject.GetComponent<BaseBubble>();
            //if you actually find a bubble, pop it.
            if (neighbor != null)
            {
                //Ignore Self
                if (neighbor == this)
                    return;


                // Hitting a cover excludes the layer-0 bubble in its cell from then on; the cover
                // itself is still handled below.
                if (neighbor is CoverBubble)
                {
                    var bubble = board.GetCell(neighbor.Position, 0);
                    if (bubble != null)//could be empty could not
                    {
                        m_excludedBubblesFromPopping.Add(bubble);
                    }
                }

                // Excluded bubbles return before reaching m_hitBubbles, so they are re-checked and
                // rejected with a warning on every step they are still touched.
                if (m_excludedBubblesFromPopping.Contains(neighbor))
                {
                    LogIt.Warn(this, "This bubble is not allowed to pop by the super for specific reasons. Please check them in the script");
                    return;
                }
                else
                {
                    isColliding = true;
                    m_hitBubbles.Add(hitObject);
                    if (!neighbor.isDropped && !neighbor.isPopped && neighbor.isPoppable)
                    {
                        var neighborBase = neighbor;
                        if (neighborBase == null)
                        {
                            return;
                        }
                        neighbor.SchedulePop(0f, neighborBase.isChainable);
                    }
                }
            }

        }

        protected override IEnumerator PopAnimationSequence()
        {
            // With no pop effect prefab the sequence ends at once, leaving the collider and art as
            // they are.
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
                popEffectGameObject.transform.SetParent(this.gameObject.transform);
                popEffectGameObject.transform.localPosition = Vector3.zero;
                popEffectGameObject.transform.localScale = Vector3.one;
                popEffectGameObject.transform.localRotation = Quaternion.identity;

				var iPPoolable = popEffectGameObject.GetComponent<IPopEffectPoolable>();
                if (iPPoolable != null)
                {
                    // Maps this bubble's state to the value CanFillSuperMeter checks; a dropped
                    // bubble counts as Drop even if also marked popped.
                    var popOrDrop = isDropped ? SuperManager.PopOrDrop.Drop : (isPopped ? SuperManager.PopOrDrop.Pop : SuperManager.PopOrDrop.Unknown);
                    
                    var shouldUpdateSuperContainer = superManager.CanFillSuperMeter(this, popOrDrop);

                    // The effect targets the meter orb only when this pop would fill the super
                    // meter and a HUD exists; otherwise it gets no target.
                    if (shouldUpdateSuperContainer && superMeterHud != null)
                    {
                        iPPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
                    }
                    else
                    {
                        iPPoolable.InitTarget(null);
                    }
                }

                // The effect first takes this bubble's position as a child, then moves under the
                // board's bubble container when this bubble still has a grid cell and was not
                // dropped.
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

            if (collider2d != null)
            {
                collider2d.enabled = false;
            }

            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }

            while (childParticleSystem != null && childParticleSystem.isPlaying)
            {
                yield return null;

                // If this object is deactivated mid-effect, the coroutine stops without returning
                // the effect to the pool.
                if (!this.gameObject.activeInHierarchy)
                {
                    yield break;
                }
            }

            PoolManager.PoolObject(popEffectGameObject);
        }
    }
}
