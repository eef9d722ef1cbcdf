/*
 * Shows the reward sprite and the level at which the reward comes, and forwards button clicks to
 * ClickEvent subscribers.
 */
namespace QuameVio.Lannodex
{
	using System;
	using QuameVio.Frameworks.Localization;
	using UnityEngine;
	using UnityEngine.UI;

	public class MissionGoalHud : MonoBehaviour
	{
		public event Action ClickEvent;

		[SerializeField]
		Button m_button;

		[SerializeField]
		Image m_rewardImage;

		[SerializeField]
		StringFormattedUITextLocalizer m_stringFormattedLocalizer;


		public void SetUI(Sprite rewardSprite, int rewardAtLevel)
		{
			m_rewardImage.sprite = rewardSprite;
			// The doubled braces survive formatting: rewardAtLevel 5 gives "{0} 5", leaving a
			// placeholder for the localizer to fill with its text.
			m_stringFormattedLocalizer.format = string.Format("{{0}} {0}", rewardAtLevel);
		}

		void Start()
		{
			m_button.onClick.AddListener(OnClick);
		}

		void OnDestroy()
		{
			if (m_button)
			{
				m_button.onClick.RemoveListener(OnClick);
			}
		}

		void OnClick()
		{
			if (ClickEvent != null)
			{
				ClickEvent();
			}
		}
	}
}
