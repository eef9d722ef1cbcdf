/*
 * Tutorial popup whose okay button closes it the same way as its close control.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class FtueStoreMivilinPopUp : ClosePopup
    {
        #region Variables
        
        [SerializeField]
        private Button m_okayButton;
        
        #endregion

        #region Popup Life Cycle methods

        /// <summary>
        /// The listener is added at intro start and removed at outro start, so reopening the popup
        /// never stacks listeners; an unassigned button is skipped.
        /// </summary>
        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            if (m_okayButton)
            {
                m_okayButton.onClick.AddListener(OnCloseClicked);
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();

            if (m_okayButton)
            {
                m_okayButton.onClick.RemoveListener(OnCloseClicked);
            }
        }

        #endregion
    }
}
