/*
 * Shows which super color is chosen by activating one of six bubble objects. NextColor steps the
 * color and raises NewSuperColorPicked, while the color property only changes the display and
 * raises no event, so loads can set it without writing back.
 */
namespace QuameVio.Lannodex
{
    using System;
    using QuameVio.BubbleShooter;
    using UnityEngine;

    public class SuperColorPicker : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_redBubbleObject;
        [SerializeField]
        private GameObject m_blueBubbleObject;
        [SerializeField]
        private GameObject m_greenBubbleObject;
        [SerializeField]
        private GameObject m_purpleBubbleObject;
        [SerializeField]
        private GameObject m_tealBubbleObject;
        [SerializeField]
        private GameObject m_yellowBubbleObject;

        public event Action<BubbleColorMask> NewSuperColorPicked;
        private BubbleColorMask m_color;
        public BubbleColorMask color
        {
            get { return m_color; }
            set
            {
                m_color = value;

                ActivateGameObject(m_color);
            }
        }

        /// <summary>
        /// The cycle is Red, Teal, Yellow, Blue, Green, Purple, then back to Red. Any other value,
        /// such as a color from old data, jumps to Red.
        /// </summary>
        public void NextColor()
        {
            switch (m_color)
            {
                case BubbleColorMask.Red:
                    m_color = BubbleColorMask.Teal;
                    break;
                case BubbleColorMask.Blue:
                    m_color = BubbleColorMask.Green;
                    break;
                case BubbleColorMask.Green:
                    m_color = BubbleColorMask.Purple;
                    break;
                case BubbleColorMask.Purple:
                    m_color = BubbleColorMask.Red;
                    break;
                case BubbleColorMask.Teal:
                    m_color = BubbleColorMask.Yellow;
                    break;
                case BubbleColorMask.Yellow:
                    m_color = BubbleColorMask.Blue;
                    break;
                default:
                    Debug.Log("No existing super color found. (Super old level data?) Going to move to red.");
                    m_color = BubbleColorMask.Red;
                    break;
            }

            ActivateGameObject(m_color);

            if (NewSuperColorPicked != null)
            {
                NewSuperColorPicked(m_color);
            }
        }

        /// <summary>
        /// Exactly one object is active for the six listed colors. For any other value, all six are
        /// hidden.
        /// </summary>
        private void ActivateGameObject(BubbleColorMask m_color)
        {
            this.m_redBubbleObject.SetActive(m_color == BubbleColorMask.Red);
            this.m_blueBubbleObject.SetActive(m_color == BubbleColorMask.Blue);
            this.m_greenBubbleObject.SetActive(m_color == BubbleColorMask.Green);
            this.m_purpleBubbleObject.SetActive(m_color == BubbleColorMask.Purple);
            this.m_tealBubbleObject.SetActive(m_color == BubbleColorMask.Teal);
            this.m_yellowBubbleObject.SetActive(m_color == BubbleColorMask.Yellow);
        }
    }
}
