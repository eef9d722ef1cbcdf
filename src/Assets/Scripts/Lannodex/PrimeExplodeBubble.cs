/*
 * Makes a bubble that flips between primed and unprimed at each turn end. When it is activated
 * while primed, it schedules pops on all poppable bubbles within hex range 2 and plays an
 * explosion in place of its usual pop animation. When unprimed, it only pops itself. Activation by
 * touch is split into two calls: OnBubbleTouchBeforeActivation sets a flag, and
 * OnBubbleTouchAfterActivation activates the bubble if the flag is set. The animator's "primed"
 * bool mirrors the state, and the same string is the save key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public class PrimeExplodeBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation
    {
        [SerializeField]
        GameObject m_artPrefab;
        [SerializeField]
        protected GameObject m_explosionEffectPrefab;
        [SerializeField]
        AudioClip m_explodeSfx;

        /// <summary>
        /// The area delay is not serialized, so every instance uses 0.2 s.
        /// </summary>
        float m_aoeExplodeDelay = 0.2f;

        bool m_primed;
        bool m_isTouchedByThrownBubble;
        /// <summary>
        /// Every assignment pushes the value to the animator, which relies on m_artAnimator
        /// assigned in OnSpawn.
        /// </summary>
        public bool primed
        {
            get { return m_primed; }
            set
            {
                m_primed = value;
                UpdateAnimator();
            }
        }

        const string saveDataPrimedKey = "primed";
        Animator m_artAnimator;

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            // In the shown code the flag is cleared only in OnSpawn, so once it is set it stays
            // true for the rest of this spawn.
            m_isTouchedByThrownBubble = true;
        }

        public void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (m_isTouchedByThrownBubble)
            {
                if (!isDropped && !isPopped && isPoppable)
                {
                    // Activation needs the bubble to be on the board, not popping, and poppable.
                    Activate();
                }

            }
        }

        //Find neighbors and schedule pop on them
        public override void Activate()
        {
            if (primed)
            {
                List<IBubble> bubbles;
                // The range can include this cell, which is why the bubble skips itself below.
                foreach (var item in Position.GetInRange(2))
                {
                    if (board.IsValidGridPosition(item))
                    {
                        bubbles = board.GetCells(item);
                        if (bubbles == null || bubbles.Count == 0)
                        {
                            //empty cell !
                            continue;
                        }
                        foreach (IBubble tempBubble in bubbles)
                        {
                            if (tempBubble == this)
                            {
                                continue;
                            }
                            if (!tempBubble.isDropped && !tempBubble.isPopped)
                            {

                                if (tempBubble.isPoppable)
                                {
                                    // Targets that are not BaseBubble are skipped because
                                    // isChainable is read from BaseBubble.
                                    BaseBubble baseBubble = tempBubble as BaseBubble;
                                    if (baseBubble == null)
                                    {
                                        continue;
                                    }
                                    tempBubble.SchedulePop(m_aoeExplodeDelay, baseBubble.isChainable);
                                }
                            }
                        }
                    }
                }
            }
            // The bubble schedules its own pop with no delay whether or not it is primed, so an
            // unprimed activation only removes itself.
            SchedulePop(0f, false);
            base.Activate();
        }

        public override void OnSpawn()
        {
            // Load art asset.
            SetArt(m_artPrefab, artPlacement);
            // UpdateAnimator uses this cached animator, so primed must not be set before this line
            // runs.
            m_artAnimator = bubbleArt.GetComponent<Animator>();

            if (m_artAnimator == null)
            {
                Debug.LogError("PrimeExplodeBubble was expecting an animator on it's art!");
            }

            m_isTouchedByThrownBubble = false;

            base.OnSpawn();
        }

        public void OnTurnStart()
        {
            UpdateAnimator();
        }

        void UpdateAnimator()
        {
            m_artAnimator.SetBool(saveDataPrimedKey, primed);
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (!primed)
            {
                // An unprimed bubble plays popSfx here only when it is dropped, then falls back to
                // the base animation.
                if (isDropped && popSfx != null)
                {
                    AudioManager.instance.PlaySoundEffect(popSfx);
                }

                yield return StartCoroutine(base.PopAnimationSequence());
                yield break;
            }

            if (m_explodeSfx != null)
                AudioManager.instance.PlaySoundEffect(m_explodeSfx);

            // Instantiate effect.
            GameObject popEffect = PoolManager.GetInstance(m_explosionEffectPrefab);
            ParticleSystem particleSystem = null;
            if (popEffect == null)
            {
                LogIt.Error(this, "null popEffect");
            }
            else
            {
                // The effect is first parented under the bubble with an identity local transform
                // so that it starts at the bubble's spot.
                popEffect.transform.parent = gameObject.transform;
                popEffect.transform.localPosition = Vector3.zero;
                popEffect.transform.localScale = Vector3.one;
                popEffect.transform.localRotation = Quaternion.identity;

                // Move the effect to the board container if on the grid and not dropped.
                if (row != -1 && col != -1 && !isDropped)
                {
                    // Unity keeps the world position when the parent changes, so the effect stays
                    // in place but now belongs to the board container.
                    popEffect.transform.parent = board.bubbleContainer;
                }

                particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
                particleSystem.Play(true);
            }

            // Immediately hide the bubble.
            if (collider2d != null)
            {
                // The collider and art are hidden right away so the explosion visually replaces
                // the bubble.
                collider2d.enabled = false;
            }
            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }

            // Wait until the effect is finished.
            while (particleSystem != null && particleSystem.isPlaying)
            {
                yield return null;
                // If the bubble is deactivated while waiting, the routine stops before the effect
                // is returned to the pool.
                if (!gameObject.activeInHierarchy)
                {
                    LogIt.Error(this, "Unexpected destroy.");
                    yield break;
                }
            }

            PoolManager.PoolObject(popEffect);
        }

        public void OnTurnEnd()
        {
            // Each turn end flips the state, so a bubble primed at the start of a turn is unprimed
            // after it and primed again one turn later.
            primed = !primed;
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);

            object loadedPrimed = null;
            // The key is optional, and when it is absent primed keeps its current value. The
            // (bool) cast needs the stored value to be a boxed bool.
            if (saveData.TryGetValue(saveDataPrimedKey, out loadedPrimed))
            {
                primed = System.Convert.ToBoolean((bool)loadedPrimed);
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            var saveData = base.GetSaveData();
            // The indexer overwrites any existing "primed" entry instead of throwing.
            saveData[saveDataPrimedKey] = primed;
            return saveData;
        }
    }
}
