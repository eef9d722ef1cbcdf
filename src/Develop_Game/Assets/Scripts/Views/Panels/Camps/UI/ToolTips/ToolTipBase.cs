/*
 * Opens a tooltip that fades its canvas group from fully opaque toward transparent while drifting
 * upward by range over lifetime seconds, driven by a coroutine that steps once per frame.
 * Reopening stops any running cycle and restarts from the new position. Subscribers get OnOpen
 * once per open and OnTic on every step.
 */
using System;
using System.Collections;

using UnityEngine;

namespace QuameVio.ToolTips
{
    [AddComponentMenu("QuameVio/UI/Tool Tip Base")]
    public class ToolTipBase : MonoBehaviour
    {
        // Events - Out
        public event Action OnOpen;
        public event Action OnTic;

        // METHODS
        #region BASE CLASS
        [ContextMenu("TestOpen")]
        void Test()
        {
            Open(position);
        }

        public void Clean()
        {
            // Subscribers are dropped before the OnClean hook runs.
            OnOpen = null;
            OnTic = null;

            OnClean();
        }

        public virtual void OnClean() { }
        #endregion

        #region INTERACTION
        internal void Open(Vector3 startPosition)
        {
            // Stopping the old cycle keeps two coroutines from changing alpha and position at
            // once.
            if (m_coroutine != null) StopCoroutine(m_coroutine);
            parentCanvasGroup.alpha = 1;

            position = startPosition;

            m_ending = Time.time + lifetime;
            // For example, with lifetime 2 and range 1, it moves 0.5 units and fades 0.5 alpha per
            // second.
            m_travel = range / lifetime;
            m_fade = 1.0f / lifetime;

            m_coroutine = StartCoroutine(RunCycle());

            if (OnOpen != null) OnOpen();
        }

        IEnumerator RunCycle()
        {
            // The loop ends on time rather than on alpha.
            while (Time.time <= m_ending)
            {
                parentCanvasGroup.alpha -= m_fade * Time.deltaTime;
                position += Vector3.up * m_travel * Time.deltaTime;

                if (OnTic != null) OnTic();

                yield return new WaitForEndOfFrame();
            }
        }
        #endregion

        // FIELDS
        #region BASE CLASS
        [SerializeField]
        protected CanvasGroup parentCanvasGroup;

        // Cannot be less than 1s
        [SerializeField]
        protected float lifetime;

        [SerializeField]
        protected float range;

        [SerializeField]
        protected bool useLocalSpace;
        #endregion

        #region INTERACTION
        /// <summary>
        /// This is the end time of the latest open, not its start time.
        /// </summary>
        public float lastUse { get { return m_ending; } }
        Coroutine m_coroutine;
        float m_ending, m_travel, m_fade;
        #endregion

        // PROPERTIES
        #region INTERACTION
        Vector3 position
        {
            get { return (useLocalSpace) ? transform.localPosition : transform.position; }
            set
            {
                if (useLocalSpace) transform.localPosition = value;
                else transform.position = value;
            }
        }
        #endregion
    }
}
