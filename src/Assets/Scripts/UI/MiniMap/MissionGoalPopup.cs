/*
 * Shows a confirm/cancel popup with a mission's reward image and goal level; the level set through
 * SetGoalLevel before the intro replaces "[x]" in the localized mission text.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MissionGoalPopup : ConfirmCancelPopup
    {
        [SerializeField]
        QuameVio.Frameworks.Localization.UITextLocalizer m_missionTextLocalizer;
        [SerializeField] Image m_rewardImage;

        int m_goalLevel;

        public void SetRewardSprite(Sprite rewardSprite)
        {
            m_rewardImage.sprite = rewardSprite;
        }

        public void SetGoalLevel(int levelNumber)
        {
            m_goalLevel = levelNumber;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Refreshing first restores the "[x]" placeholder, so a reopened popup with level 12
            // shows 12 and not the earlier number.
            m_missionTextLocalizer.RefreshText();
            m_missionTextLocalizer.text.text = m_missionTextLocalizer.text.text.Replace("[x]", m_goalLevel.ToString());
        }
    }
}
