/*
 * No-hearts popup that shows the player's coins and a heart timer and switches between two layouts
 * depending on EarnedFacebookIncent. The timer text is refreshed every frame from
 * prettyHeartTimerDelegate when one is assigned. The Facebook button raises
 * FacebookButtonClickedEvent while the popup is enabled, and HandleHeartRequestClickEvent asks
 * friends for hearts through FbService.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class NoHeartsPopup : ConfirmCancelPopup
	{
		[SerializeField]
		Text m_playerCoinText = null;
		[SerializeField]
		Text m_heartTimerText = null;

		[SerializeField]
		Button m_heartRequestButton = null;

		public event Action FacebookButtonClickedEvent;

		[SerializeField]
		Button m_facebookButton = null;
		[SerializeField]
		GameObject m_neverFacebookObject = null;
		[SerializeField]
		GameObject m_regularObject = null;

		public Transform attachPoint;
		public delegate string PrettyHeartTimerStringDelegate();
		public PrettyHeartTimerStringDelegate prettyHeartTimerDelegate;

		public bool EarnedFacebookIncent { get; set; }

		int m_playerCoinCount;
		public int playerCoinCount {
			get
			{
				return m_playerCoinCount;
			}
			set
			{
				m_playerCoinCount = value;
				// The setter writes straight to the text, so m_playerCoinText must be assigned
				// before the count is set.
				m_playerCoinText.text = m_playerCoinCount.ToString();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if(m_facebookButton)
			{
				m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(m_facebookButton)
			{
				m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
			}
		}

		protected override void OnIntroStart ()
		{
			// The two layout objects are always set to opposite states.
			if (EarnedFacebookIncent)
			{
				m_neverFacebookObject.SetActive (false);
				m_regularObject.SetActive (true);
			}
			else
			{
				m_neverFacebookObject.SetActive (true);
				m_regularObject.SetActive (false);
			}

            // Heart requests are offered only when FbService reports a login, and both this choice
            // and the layout choice happen before the base intro runs.
            if (FbService.instance.IsLoggedIn)
            {
                m_heartRequestButton.gameObject.SetActive(true);
            }
            else{
                m_heartRequestButton.gameObject.SetActive(false);
            }

			base.OnIntroStart ();
		}

		protected override void Update()
		{
			base.Update();
			if(prettyHeartTimerDelegate != null)
			{
				m_heartTimerText.text = prettyHeartTimerDelegate();
			}
		}

        public void HandleHeartRequestClickEvent()
        {
                FbService.instance.AskFriendsForHearts();
        }

        private void HandleFacebookButtonClick()
		{
			if(FacebookButtonClickedEvent != null)
			{
				FacebookButtonClickedEvent();
			}
		}
	}
}
