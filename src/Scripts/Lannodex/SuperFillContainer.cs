using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SuperFillContainer
    {
        public event Action<float> SuperFillChanged;

        public float fillValue
        {
            get
            {
                if (bubblesNeededForSuper < 0)
                {
                    // This means the super container is "disabled" And we won't bother 
                    // updating the meter at all, because it's not in play on this board.
                    return -1;
                }

                if (bubblesNeededForSuper == 0)
                {
                    // To avoid a divide by zero exception.
                    return 1f;
                }
                return Mathf.Clamp((float) m_bubblesSoFar/(float) bubblesNeededForSuper, 0f, 1f);
            }
        }

        public int bubblesNeededForSuper
        {
            get { return m_bubblesNeededForSuper; }
            set
            {
                if (m_bubblesNeededForSuper != value)
                {
                    m_bubblesNeededForSuper = value;
                    DispatchChangedEvent();
                }
            }
        }

        internal void Increment()
        {
            if (m_bubblesSoFar == int.MaxValue)
            {
                Debug.LogError("Holy moly we have a lot of bubbles in our fill container.");
                return;
            }

            m_bubblesSoFar = Mathf.Clamp(m_bubblesSoFar + 1, 0, bubblesNeededForSuper);
        }

        internal void Reset()
        {
            m_bubblesSoFar = 0;
            DispatchChangedEvent();
        }

        private int m_bubblesNeededForSuper = 0;
        private int m_bubblesSoFar = 0;

        public void DispatchChangedEvent()
        {
            if (bubblesNeededForSuper < 0)
            {
                return;
            }
            if (SuperFillChanged != null)
            {
                if (bubblesNeededForSuper == 0)
                {
                    // If you need zero bubbles for your super, then the super is always filled. Regardless of how it was originally constructed.
                    SuperFillChanged.Invoke(1.0f);
                }
                else
                {
                    var fill = fillValue;
                    SuperFillChanged.Invoke(fill);
                }
            }
        }

        internal void Fill()
        {
            if (m_bubblesSoFar != bubblesNeededForSuper)
            {
                m_bubblesSoFar = bubblesNeededForSuper;
                DispatchChangedEvent();
            }
        }
    }
}
