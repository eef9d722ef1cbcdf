/*
 * Shows a timed sale button that requests an in-app message by trigger name when tapped. Awake
 * runs Setup once the game constants have loaded. Setup hides the button unless sale info exists,
 * a level has been completed, the message exists and every eligibility check passes; if they do,
 * it starts a countdown that ticks once per second and hooks the click. Purchases reported by the
 * fulfilment event are counted in PlayerPrefs, and the button hides once the sale's limit is
 * reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IamSaleButton : MonoBehaviour
{
	[SerializeField]
	private Text timerLabel;

	private string iamTrigger;

	private void Awake()
	{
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
		if (GameConstants.iamSaleInfo == null)
		{
			LogIt.Error(this, "null iamSaleInfo");
			if (base.gameObject != null)
			{
				base.gameObject.SetActive(false);
			}
			return;
		}
		LannodexSaveService lannodexSaveService = UnityEngine.Object.FindObjectOfType<LannodexSaveService>();
		if (lannodexSaveService.playerData.highestLevelCompletedIndex < 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		string saleID = GameConstants.iamSaleInfo.saleId;
		iamTrigger = GameConstants.iamSaleInfo.triggerName;
		int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		// A new non-empty sale ID replaces the stored one and resets the stored purchase count to
		// 0. An empty ID leaves both stored values as they are.
		if (!string.IsNullOrEmpty(saleID) && saleID != PlayerPrefs.GetString("Sony_IamSaleID", string.Empty))
		{
			PlayerPrefs.SetString("Sony_IamSaleID", saleID);
			PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 0);
		}
		// This check comes after the stored sale ID is refreshed, so a count reset still takes
		// effect even when the button is hidden here.
		if (SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger, null) == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		// Any single condition hides the button: a trigger without "iam.", no SKU, the purchase
		// limit reached, server time not yet fetched, an under-thirteen player, a sale already
		// ended by server time, or purchasing disabled.
		bool shouldHide = string.IsNullOrEmpty(iamTrigger) || !iamTrigger.Contains("iam.") || string.IsNullOrEmpty(GameConstants.iamSaleInfo.saleSku) || purchasedAmount >= GameConstants.iamSaleInfo.maxPurchases || !ServerTime.isServerTimeFetched || CoppaCompliance.underThirteen || GameConstants.iamSaleInfo.endDate < ServerTime.GetCurrentServerDateTime() || !PurchaseService.Instance.PurchaseEnabled();
		if (shouldHide && base.gameObject != null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		StartCoroutine(Countdown());
		base.GetComponentInChildren<Button>().onClick.AddListener(ShowIAM);
	}

	private IEnumerator Countdown()
	{
		while (base.gameObject.activeSelf)
		{
			TimeSpan timeLeft = GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now;
			// Days are folded into hours, so 1 day 2 h 5 min 9 s shows as 26:05:09. The label is
			// written once more before the expiry check hides the button.
			timerLabel.text = GetDoubleDigitString(timeLeft.Hours + timeLeft.Days * 24) + ":" + GetDoubleDigitString(timeLeft.Minutes) + ":" + GetDoubleDigitString(timeLeft.Seconds);
			if (timeLeft.TotalSeconds <= 0.0)
			{
				base.gameObject.SetActive(false);
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	public void ShowIAM()
	{
		if (QuameVio.BubbleShooter.LoadingScreen.isLoading)
		{
			return;
		}
		int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		if (purchasedAmount < GameConstants.iamSaleInfo.maxPurchases)
		{
			Sony.IAM.Request(iamTrigger, null, null, "saleButton");
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OnSalePurchased(Product p)
	{
		// Any product whose ID contains the sale SKU as a substring counts as a sale purchase. All
		// other fulfilled products are ignored.
		if (p.definition.id.Contains(GameConstants.iamSaleInfo.saleSku))
		{
			int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
			purchasedAmount++;
			PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", purchasedAmount);
			if (purchasedAmount >= GameConstants.iamSaleInfo.maxPurchases)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	private void OnEnable()
	{
		// The handler is attached only while the button is enabled, so purchases fulfilled while
		// it is inactive are not counted here.
		PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
	}

	private void OnDisable()
	{
		PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
	}

	/// <summary>
	/// Values below 10 get a leading zero, so 7 becomes "07". Larger values, such as 120 hours, are
	/// returned unpadded.
	/// </summary>
	private string GetDoubleDigitString(int input)
	{
		if (input < 10)
		{
			return "0" + input;
		}
		return input.ToString();
	}
}
