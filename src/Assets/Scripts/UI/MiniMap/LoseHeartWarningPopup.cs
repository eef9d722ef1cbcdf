/*
 * Adds a go-back button to a confirm/cancel popup; it closes the popup like the close action, and
 * its listener is attached only while the popup is enabled.
 */
using QuameVio.BubbleShooter;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LoseHeartWarningPopup : ConfirmCancelPopup
    {
        public Button m_goBackButton;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_goBackButton.onClick.AddListener(OnCloseClicked);
        }

        protected override void OnDisable()
        {
            m_goBackButton.onClick.RemoveListener(OnCloseClicked);
            base.OnDisable();
        }
    }
}
