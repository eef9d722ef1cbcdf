/*
 * Seasonal event popup that animates itself in and out with DOTween. Update drives this: after
 * base.Update, it starts the entry animation when isOn is set and the popup is neither in nor
 * entering, and starts the exit animation when isOn clears while the popup is in. The tween
 * completion callbacks set isIn and raise the intro or outro end events. Init loads the current
 * event state and the meter values. OnIntroStart fills in the header, blurb, images and reward
 * boosters. Each frame, Update refreshes the timer and progress text. The pay-to-win button
 * forwards clicks to the PayToWin listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Popups;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;

public class SeasonalEventPopup : ClosePopup
{
	[SerializeField] private Button m_OKButton;
	[SerializeField] private Button m_PayToWinButton;
	[SerializeField] private Transform m_timerBar;
	[SerializeField] private Text m_timerText;
	[SerializeField] private Color m_timerTextColor;
	[SerializeField] private Color m_timerTextAlertColor;
	[SerializeField] private Text m_progressText;
	[SerializeField] private Image m_objectiveIcon;
	[SerializeField] private Image m_rewardIcon;
	[SerializeField] private Text m_blurbText;
	[SerializeField] private ImageFillMeter m_progressMeter;
	[SerializeField] private Text m_headerText;
	[SerializeField] private Image m_mainImage;
	[SerializeField] private Text m_coinAmountText;
	[SerializeField] private BoosterInfoHud[] m_boosterInfos;
	public Transform movementTarget;


	/// <summary>
	/// Adding a listener while one already exists is logged as an error, but the listener is still
	/// added.
	/// </summary>
	public event System.Action PayToWin
	{
		add
		{
			if (m_payToWin != null)
			{
				LogIt.Error(this, "Adding another listener to PayToWin");
			}

			m_payToWin += value;
		}
		remove
		{
			m_payToWin -= value;
		}
	}
	private event System.Action m_payToWin;
	private ActiveSeasonalEvent m_seasonalEvent = null;
	/// <summary>
	/// Copy of SeasonalEventManager.HasCompletedSeasonalEvent, refreshed by Init and each time the
	/// progress meter finishes a transition.
	/// </summary>
	private bool completed = false;
	/// <summary>
	/// The first OnEnable deactivates the object so the popup starts hidden. Init clears this flag
	/// so later enables leave the popup active.
	/// </summary>
	private bool firstLoad = true;
	private bool isIn = false;
	/// <summary>
	/// Base duration in seconds. Scaling runs over twice this value, while the rise and the fall
	/// each take one step of it.
	/// </summary>
	private float popupSpeed = 0.2f;

	public override void ClearListeners()
	{
		if (m_payToWin != null)
		{
			LogIt.Warn(this, "Listeners still exist on ClearListeners");
		}
		m_payToWin = null;

		base.ClearListeners();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		if (m_OKButton)
		{
			m_OKButton.onClick.AddListener(OnCloseClicked);
		}
		
		if (m_PayToWinButton)
		{
			m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
		}

		if (firstLoad)
		{
			gameObject.SetActive(false);
			firstLoad = false;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (m_OKButton)
		{
			m_OKButton.onClick.RemoveListener(OnCloseClicked);
		}
		
		if (m_PayToWinButton)
		{
			m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
		}
	}
	
	/// <summary>
	/// Does not call the base method. It only marks the popup as in and makes the canvas group
	/// interactable if it is not already.
	/// </summary>
	protected override void OnIntroEnd()
	{
		if (isTransitioningOut)
			LogIt.Error(this, "Unexpected intro ending while outro is already running");

		isTransitioningIn = false;
		isIn = true;

		if (canvasGroup && !interactable)
		{
			interactable = true;
			canvasGroup.interactable = true;
		}
	}

	public void Start()
	{
		m_progressMeter.TransitionDoneEvent += CheckIfComplete;
	}

	public void Init()
	{
		firstLoad = false;


		m_seasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();


		// Starts the meter at the progress the user last saw and sets its fill to the current
		// ratio. It then records the current progress as seen, so the next opening starts from
		// there.
		m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());
		m_progressMeter.fillAmount = m_seasonalEvent.GetProgressRatio();
		SeasonalEventManager.UpdateUserViewedProgress();

		// Reads the completion state immediately instead of waiting for the meter's transition
		// event.
		CheckIfComplete(0);

		m_timerBar.gameObject.SetActive(true);
		m_PayToWinButton.gameObject.SetActive(true);
	}

	public void CheckIfComplete(float fill)
	{
		completed = SeasonalEventManager.HasCompletedSeasonalEvent;
	}

	public void StartAnimationForPopup()
	{
		DispatchIntroStartEvent();
		// These tweens run together. The popup scales to full size over twice popupSpeed, rises
		// and falls by 3 units (which cancel out), and moves by the offset to the attach point.
		// Blendable moves add together, so the net motion is that offset, travelled along an arc.
		movementTarget
			.DOScale(Vector3.one, popupSpeed * 2)
			.SetAutoKill()
			.OnComplete(OnTranstioningInComplete);

		movementTarget
			.DOBlendableMoveBy(Vector3.up * 3.0f, popupSpeed)
			.SetEase(Ease.OutCirc)
			.SetAutoKill();

		movementTarget
			.DOBlendableMoveBy(-Vector3.up * 3.0f, popupSpeed)
			.SetDelay(popupSpeed)
			.SetEase(Ease.InCirc)
			.SetAutoKill();

		// The offset is measured once, when the animation starts.
		Vector3 diff = NewPopupService.Instance.attachPoint.position - movementTarget.position;
		movementTarget
			.DOBlendableMoveBy(diff, popupSpeed * 2)
			.SetAutoKill();
	}

	protected override void OnIntroStart()
	{
		base.OnIntroStart();
		if(m_coinAmountText != null)
		    m_coinAmountText.gameObject.SetActive(false);
		if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.headerLocID))
			m_headerText.text = Localization.GetText(ActiveSeasonalEvent.seasonalEventData.headerLocID);

		if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.blurbID))
			m_blurbText.text = string.Format(Localization.GetText(ActiveSeasonalEvent.seasonalEventData.blurbID), ActiveSeasonalEvent.seasonalEventData.amount);

		if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.mainChallengePopupImageId))
			ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.mainChallengePopupImageId, SpriteLoadedCallback);

		if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
			m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);

		if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.rewardIcon))
			m_rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.rewardIcon);

	    int boosterIndex = 0;
		var reward = SeasonalEventManager.GetReward();
		if(reward != null)
		    foreach (var booster in reward.boosters)
		    {
		        // Single-coin rewards are shown in the coin text and do not take up a booster
		        // slot.
		        if (booster.booster == BoosterType.CoinsSingle)
		        {
		            if (m_coinAmountText != null)
		            {
		                m_coinAmountText.gameObject.SetActive(true);
                        m_coinAmountText.text = "X" + booster.quantity;
                    }
		               
		            continue;
		        }
		        // Boosters beyond the number of huds are logged and skipped.
		        if (boosterIndex >= m_boosterInfos.Length)
		        {
		            LogIt.Error(this, "The number of boosters exceeds the number of booster huds in the popup. Limit the number of boosters given in the seasonal event.");
		            continue;
		        }
		        m_boosterInfos[boosterIndex].UpdateData(booster);
		        boosterIndex++;
		    }
		// Hides the unused huds. For example, 2 boosters with 4 huds hides huds 2 and 3.
		if (boosterIndex < m_boosterInfos.Length)
		{
		    for (int i = boosterIndex; i < m_boosterInfos.Length; i++)
		    {
		        m_boosterInfos[i].gameObject.SetActive(false);
            }
		}
	}

	void SpriteLoadedCallback(Sprite sprite)
	{
		if (sprite != null)
			m_mainImage.sprite = sprite;
	}
	
	private void OnTranstioningInComplete()
	{
		isIn = true;
		isTransitioningIn = false;
		
		DispatchIntroEndEvent();
	}

	void TransitionOut()
	{
		DispatchOutroStartEvent();

		movementTarget
			.DOScale(Vector3.zero, popupSpeed * 2)
			.SetAutoKill()
			.OnComplete(()=> TransitionOutComplete());

		movementTarget
			.DOBlendableMoveBy(-Vector3.up * 3.0f, popupSpeed)
			.SetEase(Ease.OutCirc)
			.SetAutoKill();

		movementTarget
			.DOBlendableMoveBy(Vector3.up * 3.0f, popupSpeed)
			.SetDelay(popupSpeed)
			.SetEase(Ease.InCirc)
			.SetAutoKill();

		// Moves back to this object's own position while shrinking to zero, reversing the entry
		// path.
		movementTarget
			.DOBlendableMoveBy(this.transform.position - movementTarget.position, popupSpeed * 2)
			.SetAutoKill();
	}

	private void TransitionOutComplete()
	{
		isIn = false;
		isTransitioningOut = false;

		DispatchOutroEndEvent();
	}

	protected virtual void OnPayToWinClicked()
	{
		if (m_payToWin == null)
			LogIt.Error(this, "Want to win but no one noticed");
		else
			m_payToWin();
	}

	protected override void Update()
	{
		if (m_seasonalEvent != null)
		{
			if (completed)
			{
				if (m_timerBar == null)
				{
					LogIt.Error(this, "null m_timerBar or gameObject");
				}else
					m_timerBar.gameObject.SetActive(false);
				if (m_progressText == null)
				{
					LogIt.Error(this, "null m_progressText");
				}else
					m_progressText.text = "Complete!";
				
			}
			else
			{
				if (m_seasonalEvent == null)
					LogIt.Error(this, "null seasonal event");
				else
				{
					if (m_timerText == null)
						LogIt.Error(this, "null m_timerText");
					else
					{
						m_timerText.text = m_seasonalEvent.TimeRemainingText();
						// The timer turns to the alert color when less than 5 hours remain; 4.5
						// hours shows the alert color, 6 hours the normal one.
						if(ActiveSeasonalEvent.timeRemaining != null && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
							m_timerText.color = m_timerTextAlertColor;
						else
							m_timerText.color = m_timerTextColor;
					}

					if (m_progressText == null || ActiveSeasonalEvent.seasonalEventData == null)
						LogIt.Error(this, "null m_progressText or season");
					else
						m_progressText.text = string.Empty + m_seasonalEvent.progress + '/' + ActiveSeasonalEvent.seasonalEventData.amount;
				}
			}
		}

		base.Update();

		// Chooses the animation from isOn and the state flags. The completion callbacks set or
		// clear isIn, which allows the opposite branch to run next time.
		if (isOn && !isTransitioningIn && !isIn)
			StartAnimationForPopup();
		else if (!isOn && !isTransitioningOut && isIn)
			TransitionOut();
	}
}
