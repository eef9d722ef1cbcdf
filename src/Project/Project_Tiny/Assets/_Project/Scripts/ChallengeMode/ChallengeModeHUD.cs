/*
 * Drives the challenge HUD: InitHUD stores the current challenge state and pops the HUD on, and
 * Update then refreshes the timer from it every frame. Opening the leaderboard either sends the
 * PlayMaker FSM straight to the reward step, once a finished challenge is owed a reward, or
 * fetches, wires and opens the leaderboard popup. Each popup handler routes through
 * CloseHeftysChallengeLeaderboard, which unhooks the handlers, closes the popup and runs the
 * stored close callback once.
 */
namespace QuameVio.Lannodex
{
	using System;
	using QuameVio.Popups;
	using UnityEngine;
	using UnityEngine.UI;

	public class ChallengeModeHUD : MonoBehaviour
	{
		[SerializeField]
		CollectionHudManager m_collectionHud;

		[SerializeField]
		Text m_challengeTimer;

		[SerializeField]
		Animator m_challengeHudAnimator;

		[SerializeField]
		PlayMakerFSM m_collectionFSM;

		[SerializeField]
		GameObject m_pulseHeftyIcon;

		private ActiveChallengeData m_activeChallengeData;
		private HeftysChallengeLeaderboardPopup m_heftysChallengeLeaderboardPopup;

		private LannodexSaveService saveService
		{
			get
			{
				return LannodexSaveService.Instance;
			}
		}

		private event Action CloseCallback;

		public void HandleHeftysIconClicked()
		{
			OpenHeftysChallengeLeaderboard(null);
		}

		public void OpenHeftysChallengeLeaderboard(Action closeCallbackAction = null)
		{
			Sony.IAM.Request("iam.heftyStartButton", null, null, null);

			if(closeCallbackAction != null)
			{
				// A null argument, as from HandleHeftysIconClicked, leaves any earlier callback in
				// place instead of clearing it.
				CloseCallback = closeCallbackAction;
			}

			// On this branch no popup opens and the stored callback is not run here. It waits for
			// a later close.
			if(!ChallengeManager.challengeIsInProgress && ChallengeManager.ShouldRewardPlayerIfChallengeComplete())
			{
				m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");

				return;
			}

			m_heftysChallengeLeaderboardPopup = NewPopupService.Instance.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");

			// Removing before adding keeps a reused popup instance from calling each handler
			// twice. Both Close and Home lead to the same close path.
			m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CloseEvent += CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent += HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent += CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent += HandleCollectButtonHeftysChallengeLeaderboard;

			// m_activeChallengeData is set only by InitHUD, so it is null here if InitHUD has not
			// run yet.
			m_heftysChallengeLeaderboardPopup.InitPopup(m_activeChallengeData, saveService.playerData.playerId, false);

			NewPopupService.Instance.OpenAndCloseOthers(m_heftysChallengeLeaderboardPopup);
		}

		public void InitHUD()
		{
			gameObject.SetActive(true);

			// Kept for Update to poll. It is only replaced on the next InitHUD call.
			m_activeChallengeData = ChallengeManager.GetCurrentChallengeState();

			m_challengeHudAnimator.SetBool("PopOn", true);

			if(!ChallengeManager.challengeIsInProgress)
			{
				m_pulseHeftyIcon.SetActive(false);
			}
			else
			{
				m_pulseHeftyIcon.SetActive(true);
			}
		}

		public void HideHUD()
		{
			m_challengeHudAnimator.SetBool("PopOn", false);
		}

		private void HandlePlayHeftysChallengeLeaderboard()
		{
			// Closing first runs the close callback before gameplay is requested.
			CloseHeftysChallengeLeaderboard();

			m_collectionHud.HandleHeftysChallengeGameplayRequested();
		}

		private void HandleCollectButtonHeftysChallengeLeaderboard()
		{
			CloseHeftysChallengeLeaderboard();

			m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");
		}

		private void CloseHeftysChallengeLeaderboard()
		{
			m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;

			NewPopupService.Instance.ClosePopup(m_heftysChallengeLeaderboardPopup);

			if(CloseCallback != null)
			{
				CloseCallback();
				// Cleared after the call, so each stored callback runs at most once.
				CloseCallback = null;
			}
		}

		private void Update()
		{
			// Stays null until InitHUD runs, so the timer text is left alone until then.
			if(m_activeChallengeData != null)
			{
				m_challengeTimer.text = m_activeChallengeData.TimeRemainingText();
			}
		}
	}
}
