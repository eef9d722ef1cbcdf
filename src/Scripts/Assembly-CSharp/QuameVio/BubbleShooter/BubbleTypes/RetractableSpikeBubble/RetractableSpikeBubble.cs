/*
 * A colored layer bubble whose spikes toggle at every turn end. While extended, it holds a lock
 * and pops any plain `ColoredBubble` that touches it. The on state drives an animator bool and is
 * kept in save data.
 */
namespace QuameVio.BubbleShooter
{
    using System.Collections.Generic;

    using UnityEngine;

    public class RetractableSpikeBubble : ColoredBubble, IHandleTurnEnd, IHandleBubbleTouchAfterActivation
    {
        #region Fields

        private bool m_isOn;

        #endregion

        #region Public Properties

        public override bool isLayer
        {
            get { return true; }
        }

        public bool isOn
        {
            get { return m_isOn; }
            // A lock is taken only on an off-to-on transition and released only on an on-to-off
            // transition. Assigning the same value again therefore never stacks or double-releases
            // locks.
            set
            {
                if (!m_isOn && value)
                {
                    AddLock();
                }
                else if (m_isOn && !value)
                {
                    RemoveLock();
                }

                m_isOn = value;
                if (bubbleArt)
                {
                    Animator animator = bubbleArt.GetComponent<Animator>();
                    if (animator)
                    {
                        animator.SetBool("On", m_isOn);
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Bubbles that have been dropped, scheduled to pop or already popped stop toggling.
        /// </summary>
        public virtual void OnTurnEnd()
        {
            if (isDropped || isScheduledToPop || isPopped)
            {
                return;
            }

            isOn = !isOn;
        }

        public virtual void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (!isOn)
            {
                return;
            }

            if (bubble.isPopped || bubble.isScheduledToPop)
            {
                return;
            }

            // The exact runtime type is compared, so subclasses of `ColoredBubble` are not popped
            // by the spikes.
            if (!ReferenceEquals(bubble.GetType(), typeof(ColoredBubble)))
            {
                return;
            }

            if (!isOn && !isPoppable)
            {
                return;
            }

            bubble.Pop();
        }

        /// <summary>
        /// Requires a boxed bool under "isOn", or the cast throws. Because this assignment goes
        /// through the setter, loading an on state takes the lock.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            isOn = (bool)saveData["isOn"];
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveDict = base.GetSaveData();
            saveDict.Add("isOn", isOn);
            return saveDict;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the current on state to newly created art, so a fresh animator starts in the
        /// correct pose.
        /// </summary>
        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);
            if (bubbleArt)
            {
                Animator animator = bubbleArt.GetComponent<Animator>();
                if (animator)
                {
                    animator.SetBool("On", m_isOn);
                }
            }
        }

        #endregion
    }
}
