using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Shown after winning a minimap event level: how many bubbles the level asked for. Closing it returns to the minimap.
    /// </summary>
    public class LannodexMinimapEventWinPopup
        : BubbleShooter.ClosePopup
    {
        [SerializeField] private Text m_bubblesPoppedText;

        public void PopuplateData(int totalTrackedBubbles)
        {
            if (m_bubblesPoppedText)
            {
                m_bubblesPoppedText.text = totalTrackedBubbles.ToString();
            }
        }
    }
}
