/*
 * Shows a confirm/cancel warning with the number of levels left; SetNumberOfLevelsToGo must be
 * called before the intro.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MinimapLoseProgressWarningPopup : ConfirmCancelPopup
    {
        [SerializeField]
        QuameVio.Frameworks.Localization.UITextLocalizer m_messageTextLocalizer;

        int m_levelsToGo;

        public void SetNumberOfLevelsToGo(int levelsToGo)
        {
            m_levelsToGo = levelsToGo;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Reloading the localized text first brings back "[x]" on each intro; with 3 levels,
            // "[x]" becomes "3".
            m_messageTextLocalizer.RefreshText();
            m_messageTextLocalizer.text.text = m_messageTextLocalizer.text.text.Replace("[x]", m_levelsToGo.ToString());
        }
    }
}
