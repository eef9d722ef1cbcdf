/*
 * A pooled score popup. Setting `score` updates a child `TextMesh`, and `Play` fires an animator
 * trigger and a sound, then raises `AnimationEndEvent` once the base layer's current state reaches
 * a normalized time of 1. Despawning clears subscribers and stops the wait.
 */
namespace QuameVio.BubbleShooter
{
    using System;
    using System.Collections;

    using UnityEngine;

    public class ScoreTextEffect : BasePoolable, IScoreTextEffect
    {
        #region Fields

        [SerializeField]
        private string playParameter;
        [SerializeField]
        private AudioClip sfx;

        private Animator animator;

        private TextMesh textMesh;

        private int m_score;

        #endregion

        #region Public Events

        public event Action<IScoreTextEffect> AnimationEndEvent;

        #endregion

        #region Public Properties

        public int score
        {
            get { return m_score; }
            // Before `Awake` has found the `TextMesh`, the value is only stored and the text does
            // not change.
            set
            {
                m_score = value;
                if (textMesh)
                {
                    textMesh.text = string.Empty + m_score;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing subscribers and stopping coroutines keeps a pooled instance from reporting an
        /// old animation end to a previous owner.
        /// </summary>
        public override void OnDespawn()
        {
            AnimationEndEvent = null;

            StopAllCoroutines();
        }

        #endregion

        #region Methods

        private void Awake()
        {
            textMesh = GetComponentInChildren<TextMesh>();
            animator = GetComponentInChildren<Animator>();
        }

        /// <summary>
        /// Relies on `Awake` having cached `animator`.
        /// </summary>
        public void Play()
        {
            StartCoroutine(WaitForAnimationEnd());
        }

        private IEnumerator WaitForAnimationEnd()
        {
            animator.SetTrigger(playParameter);
            global::AudioManager.instance.PlaySoundEffect(sfx);
            
            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);
            // Normalized time reaches 1.0 at the end of one pass through the current state. It is
            // checked once per frame.
            while (currentState.normalizedTime < 1.0f)
            {
                yield return null;
                currentState = animator.GetCurrentAnimatorStateInfo(0);
            }

            if (AnimationEndEvent != null)
            {
                AnimationEndEvent(this);
            }
        }
        #endregion
    }
}
