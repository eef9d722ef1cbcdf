/*
 * Drives a low-bubble warning: a bool animator parameter is on while the queue holds one to five
 * bubbles and a game is in progress, and a short sound plays when it turns on. The queue's count
 * event sets one flag and shooter events hooked up by BindTo set the other. Each property setter
 * calls Change only on a real change, and Change recomputes the combined state. Without BindTo the
 * game flag stays false, so the warning never shows.
 */
using UnityEngine;
using System.Collections;

namespace QuameVio.BubbleShooter
{
    public class BubbleQueueLowWarning : MonoBehaviour
    {
        /// <summary>
        /// Inclusive upper bound of the warning range: a count of 5 shows the warning, 6 does not.
        /// </summary>
        const int LOW_WARNING_COUNT = 5;

        [SerializeField] BubbleQueue m_bubbleQueue = default;
        [SerializeField] Animator m_animator = default;
        [SerializeField] string m_animatorBoolName = "lowBubble";
        [SerializeField] AudioClip m_sfx = default; 
        [SerializeField] float m_sfxRepeatTime = default(float);

        BubbleShooter m_shooter;
        bool m_on;
        bool m_isWithinThreshold;
        bool m_isGameActive;

        bool IsWithinThreshold
        {
            get { return m_isWithinThreshold; }
            set
            {
                if (m_isWithinThreshold != value)
                {
                    m_isWithinThreshold = value;
                    Change();
                }
            }
        }

        bool IsGameActive
        {
            get { return m_isGameActive; }
            set
            {
                if (m_isGameActive != value)
                {
                    m_isGameActive = value;
                    Change();
                }
            }
        }

        void OnEnable()
        {
            // Resets both flags on every enable. If either was true, its setter calls Change,
            // which clears the animator bool.
            const bool initialState = false;
            IsGameActive = initialState;
            IsWithinThreshold = initialState;

            m_bubbleQueue.BubbleCountChangeEvent += OnBubbleCountChanged;
        }

        void OnDisable()
        {
            m_bubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;

            // Unbinds only when BindTo has stored a shooter.
            if (m_shooter != null)
            {
                UnbindFrom(m_shooter);
            }
        }

        public void BindTo(BubbleShooter shooter)
        {
            m_shooter = shooter;
            shooter.FirstActionEvent += GameStart;
            shooter.SecondChanceEvent += GameStart;
            shooter.WinEventStart += GameEnd;
            shooter.GameOverEvent += GameEnd;
        }

        public void UnbindFrom(BubbleShooter shooter)
        {
            shooter.FirstActionEvent -= GameStart;
            shooter.SecondChanceEvent -= GameStart;
            shooter.WinEventStart -= GameEnd;
            shooter.GameOverEvent -= GameEnd;
        }

        void GameStart()
        {
            IsGameActive = true;
        }

        void GameEnd()
        {
            IsGameActive = false;
        }

        /// <summary>
        /// Overload for events that pass a bool, which is discarded.
        /// </summary>
        void GameEnd(bool ignored)
        {
            GameEnd();
        }

        void OnBubbleCountChanged(int count, bool hasBeenLow)
        {
            // Zero is excluded: a count of 0 gives false, 3 gives true, 6 gives false.
            IsWithinThreshold = count <= LOW_WARNING_COUNT && count > 0;
        }

        void Change()
        {
            m_on = m_isWithinThreshold && m_isGameActive;
            // Compares with the animator's current value, so the sound starts only on an off-to-on
            // transition.
            if (m_animator.GetBool(m_animatorBoolName) != m_on)
            {
                m_animator.SetBool(m_animatorBoolName, m_on);
                if (m_on)
                {
                    StartCoroutine(SFXRoutine());
                }
            }
        }

        IEnumerator SFXRoutine()
        {
            // Plays the clip twice and waits m_sfxRepeatTime after each play. With no clip it only
            // waits.
            for (int i = 0; i < 2;  ++i)
            {
                if (m_sfx != null)
                {
                    global::AudioManager.instance.PlaySoundEffect(m_sfx);
                }
                yield return new WaitForSeconds(m_sfxRepeatTime);
            }
        }
    }
}
