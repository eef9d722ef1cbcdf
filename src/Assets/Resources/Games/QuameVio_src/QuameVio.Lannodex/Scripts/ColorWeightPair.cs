/*
 * Pairs a colour mask with a weight, and raises WeightChangedEvent with the new value whenever the
 * weight property is set.
 */
using System;

namespace QuameVio.BubbleShooter
{
    // How often the bubble queue draws one colour in a level.
    [Serializable]
    public class ColorWeightPair
    {
        private BubbleColorMask m_color;
        private float m_weight;

        public event Action<float> WeightChangedEvent;

        /// <summary>
        /// The weight defaults to 1. The constructor writes the field directly, so it never raises
        /// WeightChangedEvent.
        /// </summary>
        public ColorWeightPair(BubbleColorMask color, float weight = 1f)
        {
            m_color = color;
            m_weight = weight;
        }

        public BubbleColorMask color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }

        public float weight
        {
            get
            {
                return m_weight;
            }
            set
            {
                m_weight = value;
                // Fires on every set, even when the value is unchanged. Setting color raises
                // nothing.
                if (WeightChangedEvent != null)
                {
                    WeightChangedEvent(m_weight);
                }
            }
        }
    }
}
