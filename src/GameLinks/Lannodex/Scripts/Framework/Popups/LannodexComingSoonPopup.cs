/*
 * Hooks the optional OK button to the inherited close handler while the popup is enabled, adding
 * the listener in OnEnable and removing it in OnDisable so repeated enables never stack it.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class LannodexComingSoonPopup : ClosePopup
    {
        [SerializeField]
        private Button m_okButton;

        #region UNITY_METHODS
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_okButton)
            {
                m_okButton.onClick.AddListener(OnCloseClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_okButton)
            {
                m_okButton.onClick.RemoveListener(OnCloseClicked);
            }
        }
        #endregion
    }
}
