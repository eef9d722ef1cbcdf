/*
 * Shows a quest or challenge reward as a box that opens on the first click and then hands out the
 * reward's booster entries one per click. Init picks the title and icon from
 * heftysChallengeReward, resets the box, the icon, the item index and the click flags, and clears
 * the service's current state. After the box opens, ClickThroughClicked calls RewardSequence,
 * which flies the icon to a HUD target and adds the item to the inventory. It then advances
 * rewardPiece and chains either to RevealReward for the next item or to closeEvent after the last
 * one. clickLock blocks clicks while this runs, and TweenOut hides the popup at once with no
 * animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Popups;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Frameworks.Localization;

public class PapaQuestRewardPopup : TweenerPopup
{
	[SerializeField] private Button m_clickthroughButton;
	[SerializeField] private Animator m_boxAnim;
	[SerializeField] private Transform m_background;
	[SerializeField] private Image m_rewardIcon;
	[SerializeField] private Text m_rewardQuantityText;
	[SerializeField] private AudioClip m_sfxGiftOpen;
	[SerializeField] private Text m_titleText;

	public CollectionHudManager hudManager;
	public Transform coinTarget;
	public Transform heartTarget;
	public Animator heartCollectAnim;
	public Transform boostersTarget;
	public Animator boosterCollectAnim;
	
	/// <summary>
	/// Extra subscribers only trigger an error log and are still added; the bool passed to them is
	/// isHeftysChallengeReward.
	/// </summary>
	public event Action<bool> closeEvent
	{
		add
		{
			if(m_closeEvent != null)
			{
				LogIt.Error(this, "Adding another listener to closeEvent");
			}
			m_closeEvent += value;
		}
		remove
		{
			m_closeEvent -= value;
		}
	}
	private event Action<bool> m_closeEvent;
	
	public event Action quickCloseEvent
	{
		add
		{
			if(m_quickCloseEvent != null)
			{
				LogIt.Error(this, "Adding another listener to quickCloseEvent");
			}
			m_quickCloseEvent += value;
		}
		remove
		{
			m_quickCloseEvent -= value;
		}
	}
	private event Action m_quickCloseEvent;

	private PapaQuestService m_papaQuestService;
	private ActivePapaQuest quest;
	private RewardData reward;
	private int rewardPiece;
	private bool popped;
	private bool clickLock;
	private Transform scaleFrom;
	private bool isHeftysChallengeReward = false;
	
	public override void ClearListeners()
	{
		if(m_quickCloseEvent != null || m_closeEvent != null)
		{
			LogIt.Warn(this, "Listeners still exist on ClearListeners");
		}
		m_quickCloseEvent = null;
		m_closeEvent = null;
		base.ClearListeners();
	}

	protected void OnEnable()
	{
		if(m_clickthroughButton)
		{
			m_clickthroughButton.onClick.AddListener(ClickThroughClicked);
		}
	}

	protected void OnDisable()
	{
		if(m_clickthroughButton)
		{
			m_clickthroughButton.onClick.RemoveListener(ClickThroughClicked);
		}
	}

	public void Start()
	{
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// For a quest reward the quest state is read before ClearCurrentState runs; a null quest only
	/// logs, and the icon still comes from the static ActivePapaQuest.quest.
	/// </summary>
	public void Init(RewardData rewardData, bool heftysChallengeReward = false)
	{
		isHeftysChallengeReward = heftysChallengeReward;

		m_papaQuestService = PapaQuestService.instance;
		reward = rewardData;
		
		if(!isHeftysChallengeReward)
		{
			m_titleText.text = Localization.GetText("QuestComplete");
			quest = m_papaQuestService.GetCurrentQuestState();

			if(quest == null)
			{
				LogIt.Error(this, "Cannot initialize the PapaQuestRewardPopup for a null quest");
			}
			
			m_papaQuestService.ClearCurrentState();
			
			if(!string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
			{
				m_rewardIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.rewardIcon);
			}
		}
		else
		{	
			m_titleText.text = Localization.GetText("Challenge_Ended");
			m_rewardIcon.sprite = m_papaQuestService.GetIcon(rewardData.icon);
		}
		
		// The icon is parked at the popup centre at zero scale, so it stays invisible until
		// RevealReward grows it; rewardPiece 0 selects the first booster entry.
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		m_rewardIcon.transform.position = transform.position;
		m_rewardIcon.transform.localScale = Vector3.zero;
		rewardPiece = 0;
		m_boxAnim.SetBool("Open", false);
		popped = false;
		clickLock = false;
		m_papaQuestService.ClearCurrentState();
	}

	/// <summary>
	/// No animation runs: the outro start state, the deactivation and the outro end events all
	/// happen within this single call.
	/// </summary>
	protected override void TweenOut()
	{
		EndTweens();
		State = TransitionState.TransitioningOut;
		DispatchOutroStartEvent();

		movementTarget.transform.localScale = Vector3.one;
		movementTarget.transform.localPosition = Vector3.zero;

		gameObjectActive = false;
		State = TransitionState.IdleOut;
		DispatchOutroEndEvent();
	}

	protected override void OnIntroEnd()
	{
		base.OnIntroEnd();
		PopIn();
	}

	public void PopIn()
	{
		m_background.gameObject.SetActive(true);
		interactable = true;
	}

	/// <summary>
	/// The first click only opens the box and leaves clickLock set; in this class only RevealReward
	/// clears it again between items.
	/// </summary>
	public void ClickThroughClicked()
	{
		if (!popped)
		{
			if (m_sfxGiftOpen != null)
			{
				AudioManager.instance.PlaySoundEffect(m_sfxGiftOpen);
			}
			m_boxAnim.SetBool("Open", true);
			popped = true;
			clickLock = true;
		}
		else if (!clickLock)
		{
			clickLock = true;
			// With two entries, the second click flies item 0 and moves to index 1, whose reveal
			// unlocks clicks; the third click flies item 1 and closes when its tween ends. The
			// unlocked close below is reached only when the list has no entries.
			if (rewardPiece < reward.boosters.Count)
			{
				RewardSequence();
				return;
			}
			clickLock = false;
			if(m_closeEvent == null)
			{
				LogIt.Error(this, "No one noticed the close");
				return;
			}
			m_closeEvent(isHeftysChallengeReward);
		}
	}

	public void RevealReward()
	{
		// NPCUnlock entries get no icon: they go straight into the inventory and raise
		// quickCloseEvent, and if it has no listener the method returns with clickLock still set.
		if(reward.boosters[rewardPiece].booster != BoosterType.NPCUnlock)
		{
			m_rewardIcon.transform.position = transform.position;
			m_rewardIcon.transform.localScale = Vector3.zero;
			// The sprite is looked up by the booster enum's name, and the "x" quantity label is
			// shown only for quantities above 1.
			m_rewardIcon.sprite = m_papaQuestService.GetIcon(reward.boosters[rewardPiece].booster.ToString());
			m_rewardQuantityText.text = "x" + Localization.ConvertInt(reward.boosters[rewardPiece].quantity);
			if(reward.boosters[rewardPiece].quantity > 1)
			{
				m_rewardQuantityText.gameObject.SetActive(true);
			}
			else
			{
				m_rewardQuantityText.gameObject.SetActive(false);
			}
			m_rewardIcon.transform.DOScale(Vector3.one, 0.3F).SetEase(Ease.OutBack);
		}
		else
		{
			RewardSystem.UpdateInventory(reward.boosters[rewardPiece], RewardSequenceType.HEFTYSCHALLENGE);
			if(m_quickCloseEvent == null)
			{
				LogIt.Error(this, "Quick close is a secret");
				return;
			}
			m_quickCloseEvent();
		}
		clickLock = false;
	}

	public void RewardSequence()
	{
		m_rewardQuantityText.gameObject.SetActive(false);
		// Booster types not listed here are not moved, but they still shrink and are still
		// granted.
		switch(reward.boosters[rewardPiece].booster)
		{
		case BoosterType.RainbowBubble:
		case BoosterType.SuperFill:
		case BoosterType.QueueExtend:
		case BoosterType.MoreBubbles:
			m_rewardIcon.transform.DOMove(boostersTarget.position, 0.5F).SetEase(Ease.InBack).OnComplete(BoosterBurst);
			break;
		case BoosterType.CoinsSingle:
			m_rewardIcon.transform.DOMove(coinTarget.position, 0.5F).SetEase(Ease.InBack).OnComplete(CoinBurst);
			break;
		case BoosterType.ExtraHearts:
			m_rewardIcon.transform.DOMove(heartTarget.position, 0.5F).SetEase(Ease.InBack).OnComplete(HeartBurst);
			break;
		}
		Tweener tweener = m_rewardIcon.transform.DOScale(Vector3.zero, 0.5F).SetEase(Ease.InBack);
		// The inventory is updated immediately, before the fly tween finishes.
		RewardSystem.UpdateInventory(reward.boosters[rewardPiece], RewardSequenceType.HEFTYSCHALLENGE);
		rewardPiece++;
		// After the last item the close is attached to the shrink tween's completion; if no one is
		// listening, clickLock stays set and further clicks are ignored.
		if(rewardPiece < reward.boosters.Count)
		{
			tweener.OnComplete(RevealReward);
		}
		else
		{
			if(m_closeEvent == null)
			{
				LogIt.Error(this, "Want to close soon but no one is listening");
			}
			else
			{
				tweener.OnComplete(
				delegate
				{
					m_closeEvent.Invoke(isHeftysChallengeReward);
				});
			}
		}
	}

	public void CoinBurst()
	{
		hudManager.PlayCoinCollectAnim();
	}
	
	public void HeartBurst()
	{
		heartCollectAnim.SetTrigger("Hit");
	}
	
	public void BoosterBurst()
	{
		boosterCollectAnim.SetTrigger("Hit");
	}
}
