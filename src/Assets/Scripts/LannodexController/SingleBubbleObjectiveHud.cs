/*
 * Shows how many units remain in a UI Text as the number, a space, then the text localized under
 * the key "left_text"; assigning quantityLeft stores the value and immediately rewrites the label,
 * so no separate refresh call is needed.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SingleBubbleObjectiveHud : MonoBehaviour
    {

        [SerializeField] Text m_objectiveText;

        int m_quantityLeft;
        
        public int quantityLeft
        {
            get
            {
                return m_quantityLeft;
            }
            set
            {
                m_quantityLeft = value;
                UpdateObjectiveText();
            }
        }
        
        void UpdateObjectiveText()
        {
            m_objectiveText.text = quantityLeft + " " + Localization.GetText("left_text", null);

        }
    }

}
