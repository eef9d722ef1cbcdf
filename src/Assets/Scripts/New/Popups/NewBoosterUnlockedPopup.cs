/*
 * A confirmation popup that announces a newly unlocked booster. The caller fills in its name,
 * description and image through UpdateInfo, and an optional sound plays when the popup's intro
 * starts.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class NewBoosterUnlockedPopup : ConfirmPopup
	{
		[SerializeField]
		private Text m_boosterText;

		[SerializeField]
		private Text m_boosterDescriptionText;

		[SerializeField]
		private Image m_boosterImage;

		[SerializeField]
		private AudioClip m_popupOpenedSFX;

		private Dictionary<BoosterType, Sprite> m_sprites;

		#region Overrides of ThemedPopup

		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			// The bool cast on a UnityEngine.Object skips playback when no clip is assigned.
			if ((bool)m_popupOpenedSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_popupOpenedSFX);
			}
		}

		#endregion

		#region Public Methods

		public void UpdateInfo(BoosterType boosterType, string localizedBoosterName, string localizedBoosterDescription, Sprite boosterSprite)
		{
			m_boosterText.text = localizedBoosterName;
			m_boosterDescriptionText.text = localizedBoosterDescription;
			m_boosterImage.sprite = boosterSprite;
		}

		#endregion
	}
}
