/*
 * Shows a rewarded-video button for free coins once an ad is ready and coin limits are configured,
 * then pops the coin reward after a watched ad. After constants load, it polls every 5 seconds
 * starting after 1 second. A successful check rolls the coin amount, shows the button and stops
 * polling. When the ad closes, the button hides and polling restarts, and the reward is shown only
 * if the watch callback fired.
 */
using System;
using Sony;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class RewardedAdFreeCoins : MonoBehaviour
{
	[SerializeField]
	private Button videoBtn;

	[SerializeField]
	private RewardsSequenceHud m_rewardSequenceHud;

	private RewardData m_freeCoinsRewardData;

	private bool didWatch;

	private void Awake()
	{
		videoBtn.gameObject.SetActive(value: false);
		videoBtn.onClick.AddListener(ShowAd);
		if (GameConstants.ConstantsLoaded)
		{
			Setup();
		}
		else
		{
			GameConstants.ConstantsLoadedEvent += Setup;
		}
	}

	private void Setup()
	{
		GameConstants.ConstantsLoadedEvent -= Setup;
		InvokeRepeating("CheckToShowAdButton", 1f, 5f);
	}

	private void CheckToShowAdButton()
	{
		if (!Advertising.IsVideoReadyAndAvailable(AdLocation.COLLECTIONCOINS))
		{
			return;
		}
		int minAmount = GameConstants.GetInt("COLLECTION_AD_COINS_MIN_AMOUNT");
		int maxAmount = GameConstants.GetInt("COLLECTION_AD_COINS_MAX_AMOUNT");
		if (minAmount == 0 || maxAmount == 0)
		{
			LogIt.Warn(this, "Why are we giving users 0 coins. Data is not received from swrve properly. Min amount :" + minAmount + " Max amount :" + maxAmount);
			return;
		}
		m_freeCoinsRewardData = new RewardData();
		// Random.Range with ints excludes the maximum: with min 10 and max 20 the amount is 10 to
		// 19.
		int quantity = UnityEngine.Random.Range(minAmount, maxAmount);
		m_freeCoinsRewardData.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, quantity, string.Empty, string.Empty));
		videoBtn.gameObject.SetActive(value: true);
		CancelInvoke();
	}

	private void ShowAd()
	{
		Advertising.ShowRewardedVideo(AdLocation.COLLECTIONCOINS, "coins", OnWatched, OnClosed);
	}

	private void OnWatched()
	{
		didWatch = true;
	}

	private void OnClosed()
	{
		if (didWatch && m_freeCoinsRewardData != null && m_rewardSequenceHud != null)
		{
			m_rewardSequenceHud.PopRewards(m_freeCoinsRewardData, RewardSequenceType.VIDEO_AD, string.Empty, paidToWin: false, RewardSequenceDoneCallback);
		}
		// Reset so a later close without a completed watch grants nothing.
		didWatch = false;
		videoBtn.gameObject.SetActive(value: false);
		InvokeRepeating("CheckToShowAdButton", 1f, 5f);
	}

	private void RewardSequenceDoneCallback()
	{
		LannodexSaveService.Instance.Save(shouldSync: true);
	}
}
