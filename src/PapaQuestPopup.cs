/*
 * Shows the current quest in a popup with a progress meter, a countdown, a blurb, icons, an OK
 * button that closes it and a pay button that raises PayToWin. Init reads everything from
 * PapaQuestService.instance, and until it has run Update skips the quest text because quest is
 * still null. Each frame Update refreshes either the countdown and progress or a completed label.
 * It then compares isOn with isIn and the transitioning flags to start a DOTween intro toward
 * NewPopupService's attach point or an outro back to this transform. The tween completion
 * callbacks set isIn and dispatch the intro or outro end events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Frameworks.Localization;

public class PapaQuestPopup : ClosePopup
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

	public Transform movementTarget;
	
	/// <summary>
	/// A second subscriber only triggers an error log and is still added, so OnPayToWinClicked
	/// calls every delegate stored.
	/// </summary>
	public event Action PayToWin
	{
		add
		{
			if(m_payToWin != null)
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
	private event Action m_payToWin;

	private PapaQuestService m_papaQuestService;
	private ActivePapaQuest quest;
	private bool completed;

	private bool isIn;
	private bool firstLoad = true;
	private float popupSpeed = 0.2F;

	/// <summary>
	/// Leftover subscribers are reported as a warning but are dropped anyway before the base class
	/// clears its own listeners.
	/// </summary>
	public override void ClearListeners()
	{
		if(m_payToWin != null)
		{
			LogIt.Warn(this, "Listeners still exist on ClearListeners");
		}
		m_payToWin = null;
		base.ClearListeners();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if(m_OKButton)
		{
			m_OKButton.onClick.AddListener(OnCloseClicked);
		}
		if(m_PayToWinButton)
		{
			m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
		}
		// On the first enable the object hides itself so the popup starts inactive; Init clears
		// firstLoad, so a popup initialised before its first enable is not hidden.
		if(firstLoad)
		{
			gameObject.SetActive(false);
			firstLoad = false;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(m_OKButton)
		{
			m_OKButton.onClick.RemoveListener(OnCloseClicked);
		}
		if(m_PayToWinButton)
		{
			m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
		}
	}
	
	protected override void OnIntroEnd()
	{
		if(isTransitioningOut)
		{
			LogIt.Error(this, "Unexpected intro ending while outro is already running");
		}
		isTransitioningIn = false;
		isIn = true;
		// Turns interaction on only if it is off; the outro check above only logs and does not
		// stop the intro from completing.
		if(canvasGroup && !interactable)
		{
			interactable = true;
			canvasGroup.interactable = true;
		}
	}

	public void Start()
	{
		// The float the meter passes is ignored; completion is simply re-read from the service
		// when the fill animation finishes.
		m_progressMeter.TransitionDoneEvent += CheckIfComplete;
	}

	public void Init()
	{
		firstLoad = false;
		m_papaQuestService = PapaQuestService.instance;
		quest = m_papaQuestService.GetCurrentQuestState();
		m_papaQuestService.DisplayCurrentState();
		// The meter animates from the value GetUserViewedProgress returns to the quest's ratio,
		// and the viewed value is updated only after it has been read.
		m_progressMeter.SetInitialValue(m_papaQuestService.GetUserViewedProgress());
		m_progressMeter.fillAmount = quest.GetProgressRatio();
		m_papaQuestService.UpdateUserViewedProgress();
		// Reads completion at once so Update can show the completed state without waiting for the
		// meter.
		CheckIfComplete(0.0F);
		m_timerBar.gameObject.SetActive(true);
		m_PayToWinButton.gameObject.SetActive(true);
		if(!string.IsNullOrEmpty(ActivePapaQuest.quest.blurbID))
		{
			// The localized text is a format string whose {0} receives the quest amount, e.g. an
			// amount of 20 fills {0} with 20.
			m_blurbText.text = String.Format(Localization.GetText(ActivePapaQuest.quest.blurbID), ActivePapaQuest.quest.amount);
		}
		if(!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
		{
			m_objectiveIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.questIcon);
		}
		if(!string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
		{
			m_rewardIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.rewardIcon);
		}
	}

	public void CheckIfComplete(float fill)
	{
		completed = m_papaQuestService.hasCompletedQuest;
	}

	public void StartAnimationForPopup()
	{
		DispatchIntroStartEvent();
		// With popupSpeed 0.2 this scales to full size over 0.4 s while blendable moves add up: 3
		// units up in 0.2 s, then 3 down in the next 0.2 s, plus the offset to the attach point
		// over 0.4 s. The hop nets zero, so the popup ends on the attach point as it was when the
		// tween started.
		movementTarget.DOScale(Vector3.one, popupSpeed * 2f).SetAutoKill().OnComplete(OnTranstioningInComplete);

		movementTarget.DOBlendableMoveBy(Vector3.up * 3F, popupSpeed).SetEase(Ease.OutCirc).SetAutoKill();
		movementTarget.DOBlendableMoveBy(-Vector3.up * 3F, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill();

		var delta = NewPopupService.Instance.attachPoint.position - movementTarget.position;
		movementTarget.DOBlendableMoveBy(delta, popupSpeed * 2f).SetAutoKill();
	}

	private void OnTranstioningInComplete()
	{
		isIn = true;
		isTransitioningIn = false;
		DispatchIntroEndEvent();
	}

	/// <summary>
	/// Mirrors the intro: it shrinks to zero, dips down and back, and moves by the offset from
	/// movementTarget back to this transform's position.
	/// </summary>
	private void TransitionOut()
	{
		DispatchOutroStartEvent();

		movementTarget.DOScale(Vector3.zero, popupSpeed * 2f).SetAutoKill().OnComplete(TransitionOutComplete);

		movementTarget.DOBlendableMoveBy(-Vector3.up * 3F, popupSpeed).SetEase(Ease.OutCirc).SetAutoKill();
		movementTarget.DOBlendableMoveBy(Vector3.up * 3F, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill();

		movementTarget.DOBlendableMoveBy(transform.position - movementTarget.position, popupSpeed * 2f).SetAutoKill();
	}

	private void TransitionOutComplete()
	{
		isIn = false;
		isTransitioningOut = false;
		DispatchOutroEndEvent();
	}

	protected virtual void OnPayToWinClicked()
	{
		if(m_payToWin == null)
		{
			LogIt.Error(this, "Want to win but no one noticed");
			return;
		}
		m_payToWin();
	}

	protected override void Update()
	{
		if(quest != null)
		{
			if(completed)
			{
				// Once the quest is complete, the timer bar is hidden and the progress label shows
				// the localized completion text.
				if(m_timerBar == null || m_timerBar.gameObject == null)
				{
					LogIt.Error(this, "null m_timerBar or gameObject");
				}
				else
				{
					m_timerBar.gameObject.SetActive(false);
				}
				if(m_progressText == null)
				{
					LogIt.Error(this, "null m_progressText");
				}
				else
				{
					m_progressText.text = Localization.GetText("Complete!");
				}
			}
			else if(quest == null)
			{
				LogIt.Error(this, "null quest");
			}
			else
			{
				if(m_timerText == null)
				{
					LogIt.Error(this, "null m_timerText");
				}
				else
				{
					m_timerText.text = quest.TimeRemainingText();
					// TotalHours must be strictly below 5, so 4 h 30 m uses the alert colour and
					// exactly 5 h 0 m keeps the normal colour.
					if(quest.TimeRemaining().TotalHours < 5.0F)
					{
						m_timerText.color = m_timerTextAlertColor;
					}
					else
					{
						m_timerText.color = m_timerTextColor;
					}
				}
				if(m_progressText == null || ActivePapaQuest.quest == null)
				{
					LogIt.Error(this, "null m_progressText or quest");
				}
				else
				{
					// Produces text such as "3/10" from the live progress and the target amount.
					m_progressText.text = string.Empty + quest.progress + "/" + ActivePapaQuest.quest.amount;
				}
			}
		}

		base.Update();

		// The intro starts only when the popup is on and neither in nor entering, and the outro
		// only when it is off, in and not already leaving.
		if (isOn && !isTransitioningIn && !isIn)
		{
			StartAnimationForPopup();
		}
		else if (!isOn && !isTransitioningOut && isIn)
		{
			TransitionOut();
		}
	}
}
