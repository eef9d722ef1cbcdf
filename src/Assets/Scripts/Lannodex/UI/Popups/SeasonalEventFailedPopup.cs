/*
 * Shows the failed seasonal event popup with progress toward the active event's target amount. It
 * also shows the objective and reward icons and the secondary art. Init must be called with the
 * current progress before the popup is shown; it reads the static active event data for the target
 * and asset names. The meter starts from the user's last viewed progress and then gets the new
 * ratio.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.ServerService;
using QuameVio.Lannodex;

public class SeasonalEventFailedPopup : ClosePopup
{
    [SerializeField]
    private Image m_objectiveIcon;
    [SerializeField]
    private Image m_rewardIcon;

    [SerializeField]
    private ImageFillMeter m_progressMeter;
    [SerializeField]
    private Text m_progressText;

    [SerializeField]
    private Image m_secondaryArtImage;
    

    public void Init(float seasonalEventProgress)
    {
        m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());

        if (ActiveSeasonalEvent.seasonalEventData == null)
        {
            LogIt.Error(this, "null ActiveSeasonalEvent.seasonalEventData");
        }
        else
        {
            // A float numerator makes this a fractional ratio. For example, progress 7 with amount
            // 15 gives a fill of about 0.467 and the text "7/15".
            m_progressMeter.fillAmount = seasonalEventProgress / ActiveSeasonalEvent.seasonalEventData.amount;
            m_progressText.text = string.Empty + seasonalEventProgress + "/" + ActiveSeasonalEvent.seasonalEventData.amount;

            // Icons are only replaced when a name is set, so empty names keep the prefab's
            // sprites.
            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
            {
                m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);
            }

            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.rewardIcon))
            {
                m_rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.rewardIcon);
            }

            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId))
            {
                ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, SpriteLoadedCallback);
            }
        }
    }


    /// <summary>
    /// The sprite is only applied when non-null, keeping the existing art when loading produced
    /// nothing.
    /// </summary>
    private void SpriteLoadedCallback(Sprite sprite)
    {
        if(sprite != null) m_secondaryArtImage.sprite = sprite;
    }
}
