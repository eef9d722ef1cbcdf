/*
 * Shows the first-time seasonal event popup, whose OK button closes it. When the intro starts, it
 * fills the header from the localized header ID of the static active event. It also requests the
 * secondary art sprite by ID and puts the result into the image through a callback. The click
 * listener is added on enable and removed on disable, so re-enabling never stacks duplicate
 * handlers.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.ServerService;
using QuameVio.Lannodex;

public class SeasonalEventFTUEPopup : ClosePopup
{

    [SerializeField]
    private Button m_OKButton;
    [SerializeField]
    private Text m_headerText;
    [SerializeField]
    private Image m_secondaryArtImage;


    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_OKButton)
        {
            m_OKButton.onClick.AddListener(OnCloseClicked);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_OKButton)
        {
            m_OKButton.onClick.RemoveListener(OnCloseClicked);
        }
    }


    protected override void OnIntroStart()
    {
        base.OnIntroStart();
        if (m_headerText == null || ActiveSeasonalEvent.seasonalEventData == null)
        {
            LogIt.Error(this, "null m_headerText or seasonalEventData");
        }
        else
        {
            // The header text stays unchanged when either the text component or the active event
            // data is null; the error log is the only effect.
            m_headerText.text = Localization.GetText(ActiveSeasonalEvent.seasonalEventData.headerLocID);
        }

        if (m_secondaryArtImage == null || ActiveSeasonalEvent.seasonalEventData == null)
        {
            LogIt.Error(this, "null m_secondaryArtImage or seasonalEventData");
        }
        else
        {
            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId))
            {
                ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, SpriteLoadedCallback);
            }
        }
    }


    /// <summary>
    /// A null sprite leaves whatever image was already assigned, so a failed fetch still shows the
    /// default art.
    /// </summary>
    private void SpriteLoadedCallback(Sprite sprite)
    {
        if (sprite != null) m_secondaryArtImage.sprite = sprite;
    }
}
