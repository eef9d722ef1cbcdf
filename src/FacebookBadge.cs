/*
 * Shows a one-time Facebook connect reward button and handles the login flow, scene reload and
 * coin grant that follow it. Setup hides the badge when the player is already linked or logged in,
 * the reward is not positive, there is no network, no age is set or the player is under thirteen,
 * or an unexpired sale with an iam trigger is running. A click starts FacebookLoginFlowController.
 * On success a static flag is set and the Collection scene is loaded, and when that scene arrives
 * OnSceneLoaded grants coins through a deep link and saves the earned flag so the reward is
 * granted once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FacebookBadge : MonoBehaviour
{
	private int loginReward;

	/// <summary>
	/// Static, so the value is shared by every badge instance, including one in the newly loaded
	/// Collection scene.
	/// </summary>
	private static bool doRewardOnSceneLoad;
	private FacebookLoginFlowController m_facebookLoginFlowController;
	private bool m_isDestroyed;
	private bool m_loadedNewScene;
	private bool waitingForSaveServiceResponse;

	private LannodexSaveService SaveService
	{
		get
		{
			return LannodexSaveService.Instance;
		}
	}

	private void Awake()
	{
        // Subscribed before Setup, so OnSceneLoaded still runs after Setup deactivates the object.
        // OnDestroy removes the subscription.
        SceneManager.sceneLoaded += OnSceneLoaded;
		if (GameConstants.ConstantsLoaded)
		{
			Setup();
		}
		else
		{
			// The reward amount comes from the constants, so Setup waits for them to load. Setup
			// then removes its own handler.
			GameConstants.ConstantsLoadedEvent += Setup;
		}
	}

	private void Setup()
	{
		GameConstants.ConstantsLoadedEvent -= Setup;
		loginReward = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
		if (!string.IsNullOrEmpty(SaveService.playerData.facebookId) || FbService.instance.IsLoggedIn || loginReward <= 0 || Application.internetReachability == NetworkReachability.NotReachable || !CoppaCompliance.ageSet ||
			CoppaCompliance.underThirteen)
		{
			gameObject.SetActive(false);
		}
		if (GameConstants.iamSaleInfo != null && GameConstants.iamSaleInfo.endDate > DateTimeOffset.Now && GameConstants.iamSaleInfo.triggerName.Contains("iam"))
		{
			gameObject.SetActive(false);
		}
		m_facebookLoginFlowController = new FacebookLoginFlowController();
	}

	public void OnLoginClicked()
	{
		// Clicks are ignored until the Facebook service is initialized.
		if (!FbService.instance.IsInitialized) {
			return;
		}
		Sony.Analytics.Basic_Event(SceneManager.GetActiveScene().name.ToLower() + "_fbConnect");
		BindCallbacksAndLock();
		m_facebookLoginFlowController.StartFlow();
	}

	private void BindCallbacksAndLock()
	{
		m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
	}

	private void UnbindCallbacksAndUnlock()
	{
		m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
	}

	private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
	{
		UnbindCallbacksAndUnlock();
		if (controller.isFacebookLoginSuccessful)
		{
			m_loadedNewScene = false;
			LannodexSaveService.cloudSyncSuccessful = false;
			if (waitingForSaveServiceResponse)
			{
				LogIt.Error(this, "Response already in progress.");
			}
			// HandleFacebookAndPlayerSyncComplete, called next, clears this flag again. It
			// receives the login result as its sync result.
			waitingForSaveServiceResponse = true;
		}
		HandleFacebookAndPlayerSyncComplete(controller.isFacebookLoginSuccessful);
	}

	private void HandleLoginReward()
	{
		UnbindCallbacksAndUnlock();
		if (SaveService == null || SaveService.playerData == null || SaveService.playerData.earnedFacebookIncent)
		{
			return;
		}
		SaveService.playerData.earnedFacebookIncent = true;
		SaveService.Save(true);
		Sony.Deeplinks.Process("grantCoins-" + loginReward);
		// After the grant, waits 10 seconds and reloads Collection if a save response is still
		// pending.
		StartCoroutine(SyncAfterFacebookTimeoutRoutine());
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != "Collection")
		{
			return;
		}
		if (doRewardOnSceneLoad)
		{
			doRewardOnSceneLoad = false;
			HandleLoginReward();
		}
	}

	private IEnumerator SyncAfterFacebookTimeoutRoutine()
	{
		yield return new WaitForSeconds(10f);
		if (waitingForSaveServiceResponse)
		{
			ReloadCollectionScene();
		}
	}

	protected virtual void HandleFacebookAndPlayerSyncComplete(bool syncSuccess)
	{
		waitingForSaveServiceResponse = false;
		if (!syncSuccess)
		{
			LogIt.Error(this, "error syncing player data after fb");
			// A failed login or sync logs the player out of Facebook, and no reward is queued.
			FbService.instance.LogOut();
		}
		else
		{
			doRewardOnSceneLoad = true;
			ReloadCollectionScene();
		}
	}

	private void ReloadCollectionScene()
	{
		// m_loadedNewScene stops Collection from loading twice, once from the flow end and once
		// from the timeout routine.
		if (!m_loadedNewScene)
		{
			LoadingScreen.LoadLevel("Collection");
			m_loadedNewScene = true;
			try
			{
				// StopAllCoroutines is skipped once the object is destroyed. A
				// MissingReferenceException from it is caught and logged.
				if (!m_isDestroyed)
				{
					StopAllCoroutines();
				}
			}
			catch (MissingReferenceException ex)
			{
				LogIt.Error(this, "What to do about " + ex + ": " + ex.Message);
			}
		}
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		m_isDestroyed = true;
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
}
