// Hefty's challenge popup: the leaderboard, the player's score and the time left; Play, Home and Collect are passed on.
namespace QuameVio.Lannodex
{
	using System;
	using QuameVio.BubbleShooter;
	using UnityEngine;
	using UnityEngine.UI;

	public class HeftysChallengeLeaderboardPopup : ClosePopup
	{
		[SerializeField]
		private HeftysChallengeLeaderboard m_leaderboard;

		[SerializeField]
		private Text m_timerText;

		[SerializeField]
		private Text m_scoreText;

		[SerializeField]
		private Button m_playButton;

		[SerializeField]
		private Button m_homeButton;

		[SerializeField]
		private Button m_collectButton;

		[SerializeField]
		private GameObject m_alertBadgeObject;

		private ActiveChallengeData m_challengeData;
		/// <summary>
		/// Backing value for DailyGiveActive; only its setter changes it, and the setter also
		/// toggles the badge.
		/// </summary>
		private int m_dailyGiveActive;

		/// <summary>
		/// Each of the three button events expects one listener: a second subscriber is still
		/// added, but an error is logged first.
		/// </summary>
		public event Action PlayButtonClickedEvent
		{
			add
			{
				if (m_playButtonClickedEvent != null)
				{
					LogIt.Error(this, "Adding another listener to PlayButtonClickedEvent");
				}
				m_playButtonClickedEvent += value;
			}
			remove
			{
				m_playButtonClickedEvent -= value;
			}
		}

		/// <summary>
		/// Backing store invoked by OnPlayClicked and nulled by ClearListeners; the home and
		/// collect events follow the same pattern.
		/// </summary>
		private event Action m_playButtonClickedEvent;

		public event Action HomeButtonClickedEvent
		{
			add
			{
				if (m_homeButtonClickedEvent != null)
				{
					LogIt.Error(this, "Adding another listener to HomeButtonClickedEvent");
				}
				m_homeButtonClickedEvent += value;
			}
			remove
			{
				m_homeButtonClickedEvent -= value;
			}
		}

		private event Action m_homeButtonClickedEvent;

		public event Action CollectButtonClickedEvent
		{
			add
			{
				if (m_collectButtonClickedEvent != null)
				{
					LogIt.Error(this, "Adding another listener to CollectButtonClickedEvent");
				}
				m_collectButtonClickedEvent += value;
			}
			remove
			{
				m_collectButtonClickedEvent -= value;
			}
		}

		private event Action m_collectButtonClickedEvent;

		// Days of the daily gift waiting: the badge shows when there is one.
		public int DailyGiveActive
		{
			get { return m_dailyGiveActive; }
			// Setting the count also refreshes the badge: 2 shows it, while 0 or a negative value
			// hides it.
			set
			{
				m_dailyGiveActive = value;
				if (m_alertBadgeObject)
				{
					m_alertBadgeObject.SetActive(m_dailyGiveActive > 0);
				}
			}
		}

		public override void ClearListeners()
		{
			// Logs a warning if any button listener is still attached, then clears all three
			// before the base class clears its own.
			if (m_playButtonClickedEvent != null || m_homeButtonClickedEvent != null || m_collectButtonClickedEvent != null)
			{
				LogIt.Warn(this, "Listeners still attached on ClearListeners()");
			}
			m_playButtonClickedEvent = null;
			m_homeButtonClickedEvent = null;
			m_collectButtonClickedEvent = null;
			base.ClearListeners();
		}

		// isAfterGameplay: opened at the end of a challenge level (Home goes back to the map) rather than from the map.
		public void InitPopup(ActiveChallengeData challengeData, string playerId, bool isAfterGameplay)
		{
			m_challengeData = challengeData;

			// Play shows only while the challenge runs and Collect only after it ends with a
			// reward due, so the two never show together; Home shows only after gameplay.
			bool challengeIsInProgress = ChallengeManager.challengeIsInProgress;
			m_playButton.gameObject.SetActive(challengeIsInProgress);
			m_collectButton.gameObject.SetActive(!challengeIsInProgress && ChallengeManager.ShouldRewardPlayerIfChallengeComplete());
			m_homeButton.gameObject.SetActive(isAfterGameplay);

			// With null challenge data the score reads 0 and the timer text stays empty.
			m_scoreText.text = m_challengeData != null ? m_challengeData.progress.ToString() : "0";
			UpdateTimerText();

			m_leaderboard.gameObject.SetActive(true);
			m_leaderboard.InitializeLeaderboard(playerId);
		}

		/// <summary>
		/// Button listeners are added on enable and removed on disable, after the base class
		/// handles its own, so clicks reach the handlers only while the popup is active.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_playButton)
			{
				m_playButton.onClick.AddListener(OnPlayClicked);
			}
			if (m_homeButton)
			{
				m_homeButton.onClick.AddListener(OnHomeClicked);
			}
			if (m_collectButton)
			{
				m_collectButton.onClick.AddListener(OnCollectClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_playButton)
			{
				m_playButton.onClick.RemoveListener(OnPlayClicked);
			}
			if (m_homeButton)
			{
				m_homeButton.onClick.RemoveListener(OnHomeClicked);
			}
			if (m_collectButton)
			{
				m_collectButton.onClick.RemoveListener(OnCollectClicked);
			}
		}

		protected override void Update()
		{
			base.Update();
			// Refreshed every frame so the remaining-time text keeps counting while the popup is
			// open.
			UpdateTimerText();
		}

		private void UpdateTimerText()
		{
			if (m_timerText)
			{
				m_timerText.text = m_challengeData != null ? m_challengeData.TimeRemainingText() : string.Empty;
			}
		}

		/// <summary>
		/// Each click handler forwards to its event; with no listener it logs an error and returns.
		/// </summary>
		private void OnPlayClicked()
		{
			if (m_playButtonClickedEvent == null)
			{
				LogIt.Error(this, "Want to play but no one is listening");
				return;
			}
			m_playButtonClickedEvent();
		}

		private void OnHomeClicked()
		{
			if (m_homeButtonClickedEvent == null)
			{
				LogIt.Error(this, "Want to go home but no one is listening");
				return;
			}
			m_homeButtonClickedEvent();
		}

		private void OnCollectClicked()
		{
			if (m_collectButtonClickedEvent == null)
			{
				LogIt.Error(this, "Want to collect but no one is listening");
				return;
			}
			m_collectButtonClickedEvent();
		}
	}
}
