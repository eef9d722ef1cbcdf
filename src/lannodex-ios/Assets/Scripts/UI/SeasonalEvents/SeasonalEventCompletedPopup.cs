/// <summary>
/// Completion popup whose OK button closes it. On each intro it requests the active seasonal
/// event's secondary image from ContentDownloadManager, and SpriteLoadedCallback places the sprite
/// when it arrives.
/// </summary>
public class SeasonalEventCompletedPopup : QuameVio.BubbleShooter.ClosePopup
{
	[UnityEngine.SerializeField]
	UnityEngine.UI.Button m_OKButton;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image m_secondaryArtImage;
	#region Unity Callbacks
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

	#endregion
	protected override void OnIntroStart()
	{
		base.OnIntroStart();

		// With no image ID, no request is made and the image keeps whatever sprite it had.
		if (!string.IsNullOrEmpty(QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId))
		{
			QuameVio.ServerService.ContentDownloadManager.GetSprite(QuameVio.Lannodex.ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, SpriteLoadedCallback);
		}
	}
	void SpriteLoadedCallback(UnityEngine.Sprite sprite)
	{
		m_secondaryArtImage.sprite = sprite;
	}
}
