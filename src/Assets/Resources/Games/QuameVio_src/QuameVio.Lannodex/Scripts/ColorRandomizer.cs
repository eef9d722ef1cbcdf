/*
 * Draws bubble colours for one random type from six per-colour weights. Each weight is set through
 * a property that raises its own change event on every assignment, while randomType changes
 * without one. GetRandomColor, GetRandomComplementOnce and GetRandomComplementEach share the
 * active colour and the kept complement. All three end in DrawColor, the single weighted draw over
 * a copy of the weights. A complement is drawn with the active colour left out, so asking for one
 * first draws the active colour. ResetActiveRandomBubble clears both kept colours, so the next
 * call of any draw method starts fresh.
 */
using System;

namespace QuameVio.BubbleShooter
{
    // Draws the colours of the random bubbles of one RandomType by its six weights.
    // The colour last drawn is the active one. PER_LEVEL keeps it for every bubble of the type until
    // ResetActiveRandomBubble; any other method draws anew each time. A complement is a colour other than the
    // active one: "once" draws one and keeps it, "each" draws anew each time.
    public class ColorRandomizer
    {
        private RandomType m_randomType;
        private RandomMethod m_randomMethod;
        private float m_blueRandomWeight;
        private float m_redRandomWeight;
        private float m_greenRandomWeight;
        private float m_yellowRandomWeight;
        private float m_purpleRandomWeight;
        private float m_tealRandomWeight;

        /// <summary>
        /// None until the first draw that finds a positive weight, and again after
        /// ResetActiveRandomBubble; under PER_LEVEL a non-None value is handed out unchanged.
        /// </summary>
        private BubbleColorMask m_activeColor = BubbleColorMask.None;
        /// <summary>
        /// Kept by GetRandomComplementOnce until ResetActiveRandomBubble, even if the active colour
        /// is redrawn in the meantime.
        /// </summary>
        private BubbleColorMask m_complementOnceColor = BubbleColorMask.None;

        public event Action<RandomMethod> RandomMethodChangedEvent;
        public event Action<float> BlueRandomWeightChangedEvent;
        public event Action<float> RedRandomWeightChangedEvent;
        public event Action<float> GreenRandomWeightChangedEvent;
        public event Action<float> YellowRandomWeightChangedEvent;
        public event Action<float> PurpleRandomWeightChangedEvent;
        public event Action<float> TealRandomWeightChangedEvent;

        /// <summary>
        /// Weights start at 0 and the method at RandomMethod's zero value; until some weight is set
        /// above 0, every draw returns None.
        /// </summary>
        public ColorRandomizer(RandomType randomType)
        {
            m_randomType = randomType;
        }

        public RandomType randomType
        {
            get
            {
                return m_randomType;
            }
            set
            {
                m_randomType = value;
            }
        }

        public RandomMethod randomMethod
        {
            get
            {
                return m_randomMethod;
            }
            set
            {
                // The event fires on every assignment, including one that sets the same value;
                // listeners get the new method.
                m_randomMethod = value;
                if (RandomMethodChangedEvent != null)
                {
                    RandomMethodChangedEvent(m_randomMethod);
                }
            }
        }

        public float blueRandomWeight
        {
            get
            {
                return m_blueRandomWeight;
            }
            set
            {
                m_blueRandomWeight = value;
                if (BlueRandomWeightChangedEvent != null)
                {
                    BlueRandomWeightChangedEvent(m_blueRandomWeight);
                }
            }
        }

        public float redRandomWeight
        {
            get
            {
                return m_redRandomWeight;
            }
            set
            {
                m_redRandomWeight = value;
                if (RedRandomWeightChangedEvent != null)
                {
                    RedRandomWeightChangedEvent(m_redRandomWeight);
                }
            }
        }

        public float greenRandomWeight
        {
            get
            {
                return m_greenRandomWeight;
            }
            set
            {
                m_greenRandomWeight = value;
                if (GreenRandomWeightChangedEvent != null)
                {
                    GreenRandomWeightChangedEvent(m_greenRandomWeight);
                }
            }
        }

        public float yellowRandomWeight
        {
            get
            {
                return m_yellowRandomWeight;
            }
            set
            {
                m_yellowRandomWeight = value;
                if (YellowRandomWeightChangedEvent != null)
                {
                    YellowRandomWeightChangedEvent(m_yellowRandomWeight);
                }
            }
        }

        public float purpleRandomWeight
        {
            get
            {
                return m_purpleRandomWeight;
            }
            set
            {
                m_purpleRandomWeight = value;
                if (PurpleRandomWeightChangedEvent != null)
                {
                    PurpleRandomWeightChangedEvent(m_purpleRandomWeight);
                }
            }
        }

        public float tealRandomWeight
        {
            get
            {
                return m_tealRandomWeight;
            }
            set
            {
                m_tealRandomWeight = value;
                if (TealRandomWeightChangedEvent != null)
                {
                    TealRandomWeightChangedEvent(m_tealRandomWeight);
                }
            }
        }

        // Forget the active colour: the next draw picks a new colour for the whole type.
        public void ResetActiveRandomBubble()
        {
            m_activeColor = BubbleColorMask.None;
            m_complementOnceColor = BubbleColorMask.None;
        }

        public BubbleColorMask GetRandomColor()
        {
            // PER_LEVEL redraws only while no colour is active, so a None draw (no positive
            // weight) is retried on the next call; any other method redraws on every call.
            if (m_randomMethod != RandomMethod.PER_LEVEL || m_activeColor == BubbleColorMask.None)
            {
                m_activeColor = DrawColor(BubbleColorMask.None);
            }
            return m_activeColor;
        }

        public BubbleColorMask GetRandomComplementOnce()
        {
            // None means nothing is kept yet; if the draw itself gives None, the next call draws
            // again.
            if (m_complementOnceColor == BubbleColorMask.None)
            {
                m_complementOnceColor = DrawComplement();
            }
            return m_complementOnceColor;
        }

        public BubbleColorMask GetRandomComplementEach()
        {
            return DrawComplement();
        }

        private BubbleColorMask DrawComplement()
        {
            // A complement needs an active colour to leave out, so one is drawn first; under
            // PER_LEVEL this also fixes the colour for the rest of the type's bubbles.
            if (m_activeColor == BubbleColorMask.None)
            {
                GetRandomColor();
            }

            // Example: with only Blue weighted at 2 and Blue active, every remaining weight is 0,
            // so DrawColor gives None. The warning is logged and the fallback draws from all
            // colours, which returns Blue, the active colour itself.
            BubbleColorMask color = DrawColor(m_activeColor);
            if (color == BubbleColorMask.None)
            {
                LogIt.Warn(this, "No colour but " + m_activeColor + " has a weight in " + m_randomType + ". Drawing from all colours.");
                color = DrawColor(BubbleColorMask.None);
            }
            return color;
        }

        // A colour by the weights, leaving out the excluded one; None when no weight is left.
        private BubbleColorMask DrawColor(BubbleColorMask excluded)
        {
            // Colours and weights pair by index, so both arrays must list the colours in the same
            // order; weights is a local copy, so zeroing the excluded entry leaves the fields
            // untouched.
            BubbleColorMask[] colors =
            {
                BubbleColorMask.Blue, BubbleColorMask.Red, BubbleColorMask.Green,
                BubbleColorMask.Yellow, BubbleColorMask.Purple, BubbleColorMask.Teal
            };
            float[] weights =
            {
                m_blueRandomWeight, m_redRandomWeight, m_greenRandomWeight,
                m_yellowRandomWeight, m_purpleRandomWeight, m_tealRandomWeight
            };

            float totalWeight = 0f;
            for (int i = 0; i < colors.Length; i++)
            {
                // With excluded set to None, no entry matches, because None is not among the six,
                // and nothing is left out.
                if (colors[i] == excluded)
                {
                    weights[i] = 0f;
                }
                // Zero and negative weights add nothing to the total and can never be drawn.
                if (weights[i] > 0f)
                {
                    totalWeight += weights[i];
                }
            }

            if (totalWeight <= 0f)
            {
                return BubbleColorMask.None;
            }

            // Example: Blue 1 and Green 3, the rest 0, total 4. A random of 2.5 passes Blue (2.5 ≥
            // 1, leaving 1.5), skips Red and stops at Green (1.5 < 3), so Blue wins a quarter of
            // draws and Green three quarters.
            float random = UnityEngine.Random.Range(0f, totalWeight);
            BubbleColorMask lastColor = BubbleColorMask.None;
            for (int i = 0; i < colors.Length; i++)
            {
                if (weights[i] <= 0f)
                {
                    continue;
                }
                if (random < weights[i])
                {
                    return colors[i];
                }
                random -= weights[i];
                lastColor = colors[i];
            }
            // Reached when random ends at or above the last weight, as when Range returns its
            // inclusive upper bound; the last colour with a positive weight then wins.
            return lastColor;
        }
    }
}
