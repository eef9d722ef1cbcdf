/*
 * Runs the title screen: it starts a player-data sync, may show a two-second splash and an age
 * gate, then hides the buttons behind a loading indicator until the sync ends, the Facebook
 * service is initialized, and game constants load or three seconds pass. After that the play
 * button appears, and the Facebook login button appears only for an initialized, logged-out player
 * whose age is set and at least thirteen. Play goes straight into the first level for a brand-new
 * player and loads the collection scene otherwise. The login flow hides both buttons until it ends
 * and goes on to gameplay on success, and Escape opens an exit confirmation when no popup is open.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio
{
	namespace Lannodex
	{
		public class TitleScreenController : MonoBehaviour
		{
			[SerializeField]
			private Button m_playButton;

			[SerializeField]
			private Button m_facebookButton;

			[SerializeField]
			private GameObject m_loadingIndicator;

			[SerializeField]
			private GameObject spaSplash;

			private FacebookLoginFlowController m_facebookLoginFlowController;

			private LannodexSaveService SaveService
            {
                get { return LannodexSaveService.Instance; }
            }

            private IPopupService PopupService
            {
                get { return NewPopupService.Instance; }
            }

			/// <summary>
			/// True only while Start waits in its loading loop, so an age entered during loading
			/// cannot reveal the Facebook button early; Start sets that button itself once loading
			/// ends.
			/// </summary>
			private bool m_isWaitingForInitialServerResponse;

			[SerializeField]
			private string collectionSceneName = "Collection";

			private IEnumerator Start()
			{
				// Started here, before the splash and age gate, and awaited later by the loop that
				// polls isSyncingPlayerData.
				SaveService.SyncPlayerData(null);

				Bind();

				// A lastLevelCompleted of 0 shows the splash for two seconds before the age gate
				// and loading begin; StartLevel0 later sets this field to -1.
				if(SaveService.playerData.lastLevelCompleted == 0)
				{
					yield return StartCoroutine(ShowCustomSplashScreen());
				}
				if(!CoppaCompliance.ageSet)
				{
					// The popup is opened without waiting, so Start carries on into loading while
					// it is up and HandleAgeReceived reacts when an age is entered.
					ShowAgeGatePopup();
				}

				Frameworks.Localization.Localization.CdnRefresh();

				Sony.Analytics.Funnel_event(FunnelEvents.GAME_LAUNCHED);

				// Created once per title screen; StartFacebookLoginFlow reuses this instance for
				// every login attempt.
				m_facebookLoginFlowController = new FacebookLoginFlowController();

				m_playButton.gameObject.SetActive(false);
				m_facebookButton.gameObject.SetActive(false);
				m_loadingIndicator.SetActive(true);
				m_isWaitingForInitialServerResponse = true;
				float gameConstantsTimeout = 3.0f;

				// Waits frame by frame. Only the constants check has a timeout: if constants never
				// load, the loop exits after about 3 seconds of summed Time.deltaTime once sync
				// and initialization are done, but a pending sync or Facebook initialization keeps
				// it waiting with no limit.
				for(float elapsedTime = 0; SaveService.isSyncingPlayerData || !FbService.instance.IsInitialized || (!GameConstants.ConstantsLoaded && elapsedTime < gameConstantsTimeout); elapsedTime += Time.deltaTime)
				{
					yield return null;
				}

				m_playButton.gameObject.SetActive(true);
				// Same rule as OnFacebookLoginFlowEnd and HandleAgeReceived: an unknown or
				// under-thirteen age never gets the login button.
				m_facebookButton.gameObject.SetActive(FbService.instance.IsInitialized && !FbService.instance.IsLoggedIn && CoppaCompliance.ageSet && CoppaCompliance.thirteenOrOver);

				m_loadingIndicator.SetActive(false);
				m_isWaitingForInitialServerResponse = false;
			}

			private void Bind()
			{
				m_playButton.onClick.AddListener(OnPlayButtonClicked);
				m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
			}

			private void Unbind()
			{
				// Null checks needed to allow for prefab replacement
				if(m_playButton)
				{
					m_playButton.onClick.RemoveListener(OnPlayButtonClicked);
				}

				if(m_facebookButton)
				{
					m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
				}
			}

			private void OnDestroy()
			{
				Unbind();
			}

			private void OnPlayButtonClicked()
			{
				// Drop player into main flow.
				GoToGameplay();
			}
			
			private void OnFacebookButtonClicked()
			{
				// An existing session is ended first so the flow below always starts logged out.
				if (FbService.instance.IsLoggedIn)
				{
					FbService.instance.LogOut();
				}

				StartFacebookLoginFlow();
			}

			private void StartFacebookLoginFlow()
			{
				// Both buttons stay hidden for the whole flow; OnFacebookLoginFlowEnd brings them
				// back.
				m_facebookButton.gameObject.SetActive(false);
				m_playButton.gameObject.SetActive(false);

				m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
				m_facebookLoginFlowController.StartFlow();
			}

			private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
			{
				m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.ageSet && CoppaCompliance.thirteenOrOver);
				m_playButton.gameObject.SetActive(true);

				if(controller.isFacebookLoginSuccessful)
				{
					GoToGameplay();
				}
			}

			public void GoToGameplay()
			{
				// Analytics and the load-time timer start before the branch, so both paths are
				// recorded the same way.
				Sony.Analytics.Funnel_event(FunnelEvents.TITLE_PLAY_CLICKED);
				Sony.Analytics.Basic_Event("smurfstitle_playButon");
				Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.TITLE_COLLECTION);

				// Only a player who has never completed a level (index -1) and has not played the
				// first-time level goes straight into it; everyone else loads the collection scene
				// through the loading screen.
				if(!SaveService.playerData.smurfetteFtueLevelPlayed &&
					SaveService.playerData.highestLevelCompletedIndex == -1)
				{
					StartLevel0();
				}
				else
				{
					LoadingScreen.LoadLevel(collectionSceneName);
				}
			}

			public void StartLevel0()
			{
				SaveService.playerData.currentMissionId = "FindSmurfette";
				SaveService.playerData.lastLevelCompleted = -1;

				int levelIndex = 0;
				// For levelIndex 0 this passes -1 as the configured level index.
				BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex - 1);
				BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
				BaseGameInitializer.PlayLevel("LannodexGameplay", false);
			}

			private IEnumerator ShowCustomSplashScreen()
			{
				spaSplash.SetActive(true);
				yield return new WaitForSeconds(2.0f);
				spaSplash.SetActive(false);
			}

			#region AgePopup

			private void ShowAgeGatePopup()
			{
				AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");
				popup.AgeReceived += HandleAgeReceived;
				PopupService.OpenAndGoToFrontOfQueue(popup);
			}

			/// <summary>
			/// Stores the age, updates the login button under the same age rules, then unsubscribes
			/// and closes the popup.
			/// </summary>
			private void HandleAgeReceived(int age)
			{
				CoppaCompliance.SetAge(age);
				m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.ageSet && CoppaCompliance.thirteenOrOver && !m_isWaitingForInitialServerResponse);
				HideAgeGatePopup();
			}

			private void HideAgeGatePopup()
			{
				AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");
				popup.AgeReceived -= HandleAgeReceived;
				PopupService.ClosePopup(popup);
			}

			#endregion

			#region ExitAppConfirmationPopup

			private void OpenExitConfirmationPopup()
			{
				ExitPopup popup = PopupService.GetPopup<ExitPopup>("ExitPopup");
				popup.ConfirmEvent += HandleConfirmExitPopup;
				popup.CancelEvent += HandleCancelExitPopup;
				PopupService.OpenAndCloseOthers(popup);
			}

			private void HandleConfirmExitPopup()
			{
				Application.Quit();
			}

			private void HandleCancelExitPopup()
			{
				CloseExitConfirmationPopup();
			}

			private void CloseExitConfirmationPopup()
			{
				ExitPopup popup = PopupService.GetPopup<ExitPopup>("ExitPopup");
				popup.ConfirmEvent -= HandleConfirmExitPopup;
				popup.CancelEvent -= HandleCancelExitPopup;
				PopupService.ClosePopup(popup);
			}

			#endregion

			private void Update()
			{
				// Unity also reports the Android back button as Escape, so this handles both.
				if(Input.GetKeyUp(KeyCode.Escape))
				{
					OnBackButton();
				}
			}

			private void OnBackButton()
			{
				// Back is ignored during a scene load and opens the exit confirmation only when no
				// popup is active, so it never stacks on the age gate or an already open exit
				// popup.
				if(LoadingScreen.isLoading)
				{
					return;
				}

				if(PopupService.activePopup == null)
				{
					OpenExitConfirmationPopup();
				}
			}
		}
	}
}
