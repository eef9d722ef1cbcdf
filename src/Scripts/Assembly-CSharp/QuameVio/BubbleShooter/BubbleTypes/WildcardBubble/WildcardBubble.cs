/*
 * A bubble that takes on the single color of the bubble that touches it. The art is swapped
 * through a color-to-prefab table, and a color-change particle effect and a sound are played. Its
 * pop animation plays a pooled particle effect that is left at the board position, then hides the
 * bubble and waits for the particles to finish.
 */
namespace QuameVio.BubbleShooter
{
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    public class WildcardBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        #region Fields

        /// <summary>
        /// Each color must appear at most once here, because the lookup table is built with `Add`,
        /// which throws on duplicates.
        /// </summary>
        [SerializeField]
        private ColorGameObjectPlacement[] artPrefabPairs;
        [SerializeField]
        private AudioClip transformSfx;

        private Dictionary<BubbleColorMask, ColorGameObjectPlacement> m_artPrefabs;

        [SerializeField]
        private ColorGameObjectPair[] changeColorEffectPrefabPairs;

        private Dictionary<BubbleColorMask, GameObject> m_changeColorEffectPrefabs;

        #endregion

        #region Properties

        /// <summary>
        /// Built lazily on first access from the serialized array.
        /// </summary>
        private Dictionary<BubbleColorMask, ColorGameObjectPlacement> artPrefabs
        {
            get
            {
                if (m_artPrefabs == null)
                {
                    m_artPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPlacement>();
                    foreach (ColorGameObjectPlacement pair in artPrefabPairs)
                    {
                        m_artPrefabs.Add(pair.color, pair);
                    }
                }

                return m_artPrefabs;
            }
        }

        private Dictionary<BubbleColorMask, GameObject> changeColorEffectPrefabs
        {
            get
            {
                if (m_changeColorEffectPrefabs == null)
                {
                    m_changeColorEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
                    foreach (ColorGameObjectPair pair in changeColorEffectPrefabPairs)
                    {
                        m_changeColorEffectPrefabs.Add(pair.color, pair.gameObject);
                    }
                }

                return m_changeColorEffectPrefabs;
            }
        }

        #endregion

        #region Public Properties

        public override BubbleColorMask bubbleColorMask
        {
            get { return m_bubbleColorMask; }
            // Art is rebuilt when none exists yet or when the color actually changes. The mask
            // must be a key in `artPrefabs`, or the indexer throws.
            set
            {
                BubbleColorMask prevColorMask = m_bubbleColorMask;
                m_bubbleColorMask = value;
                if (bubbleArt == null || prevColorMask != m_bubbleColorMask)
                {
                    SetArt(artPrefabs[m_bubbleColorMask].gameObject, artPrefabs[m_bubbleColorMask].placement);
                }
            }
        }

        #endregion

        #region Public Methods

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
            {
                return;
            }

            // Colorless bubbles and multi-color bubbles leave the wildcard unchanged.
            if (bubble.bubbleColorMask == BubbleColorMask.None || bubble.bubbleColorMask.HasMultipleColors())
            {
                return;
            }

            bubbleColorMask = bubble.bubbleColorMask;
            // Colors without an effect entry still change the art, but they show no effect and
            // play no sound.
            if (changeColorEffectPrefabs.ContainsKey(bubbleColorMask))
            {
                GameObject changeEffectPrefab = changeColorEffectPrefabs[bubbleColorMask];
                if (changeEffectPrefab)
                {
                    // This effect is instantiated rather than taken from the pool. It is parented
                    // to the bubble at the origin with identity scale and rotation.
                    GameObject changeEffect = Instantiate(changeEffectPrefab);
                    changeEffect.transform.parent = gameObject.transform;
                    changeEffect.transform.localPosition = Vector3.zero;
                    changeEffect.transform.localScale = Vector3.one;
                    changeEffect.transform.localRotation = Quaternion.identity;
                    ParticleSystem particleSystem = changeEffect.GetComponentInChildren<ParticleSystem>();
                    particleSystem.Play();
                    global::AudioManager.instance.PlaySoundEffect(transformSfx);
                }
            }
        }

        #endregion

        #region Methods

        protected override IEnumerator PopAnimationSequence()
        {
            if (popEffectPrefab == null)
            {
                yield break;
            }

            GameObject popEffect = PoolManager.GetInstance(popEffectPrefab);
            popEffect.transform.parent = gameObject.transform;
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;
            // Assigning `transform.parent` keeps the world position, so the effect stays where the
            // bubble was but lives under the board container. This happens only while the bubble
            // is on the grid and not dropped.
            if (row != -1 && col != -1 && !isDropped)
            {
                popEffect.transform.parent = board.bubbleContainer;
            }

            ParticleSystem particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
            particleSystem.Play();
            collider2d.enabled = false;
            bubbleArt.SetActive(false);
            // Polls once per frame until the particles stop, then returns the effect to the pool.
            while (particleSystem.isPlaying)
            {
                yield return null;
            }

            PoolManager.PoolObject(popEffect);
        }

        /// <summary>
        /// Resets to `None`, which calls `SetArt` when no art exists yet or the previous color
        /// differs. This requires a `None` entry in `artPrefabPairs`.
        /// </summary>
        public override void OnSpawn()
        {
            bubbleColorMask = BubbleColorMask.None;
            base.OnSpawn();
        }
        #endregion
    }
}
