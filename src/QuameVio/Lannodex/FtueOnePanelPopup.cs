/*
 * Animator popup that hands a tutorial data object to its initializer when it is set up.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class FtueOnePanelPopup : AnimatorPopup
    {
        #region Variables

        [UnityEngine.SerializeField]
        private FtueInitializer m_ftueInitializer;

        private Ftue m_ftueData;

        #endregion

        #region Public Methods

        /// <summary>
        /// A null argument is still stored, but initialization is skipped.
        /// </summary>
        public void InitPopup(Ftue ftueData)
        {
            m_ftueData = ftueData;
            if (m_ftueData != null)
            {
                m_ftueInitializer.Initialize(m_ftueData);
            }
        }

        #endregion
    }
}
