/*
 * Popup that lets any number of extra buttons trigger the same close handling as its base close.
 */
using QuameVio.BubbleShooter;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class ExtraClosePopup : ClosePopup
    {
        #region Variables

        [UnityEngine.SerializeField]
        private Button[] m_closeButtons;

        #endregion

        #region Unity Methods

        /// <summary>
        /// Listeners are added on enable and removed on disable, so each button holds a single
        /// listener for each period the popup is enabled.
        /// </summary>
        protected override void OnEnable()
        {
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.AddListener(OnCloseClicked);
            }

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.RemoveListener(OnCloseClicked);
            }
        }

        #endregion
    }
}
