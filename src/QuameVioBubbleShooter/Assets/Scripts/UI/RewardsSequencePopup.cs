/*
 * Shows a gift box popup that opens on the first click and then hands out the rewards in
 * RewardData.boosters one per click. SetupPopup must run first: it stores the HUD targets, the
 * reward and the sequence type, and skins the box. OnIntroStart resets the click state and the
 * title, and OnIntroEnd makes the popup interactable. ClickThroughClicked drives the sequence
 * through popped, clickLock and rewardPiece. RevealReward shows each reward, and RewardSequence
 * flies it to its HUD target and then chains to the next reveal, or to the close event after the
 * last one.
 */
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.BubbleShooter;

public class RewardsSequencePopup : TweenerPopup
{
	/// <summary>
	/// One skin for the box; SetupPopup picks the entry whose boxId equals the reward icon ID.
	/// </summary>
	[Serializable]
	public class BoxImages {
		public string boxId;
        public Texture normalTexture;
        public Sprite squishedTexture;
        public Sprite whiteGiftTexture;
        public Texture ghostGiftTexture;
    }
    #region Serialized Variables
    [SerializeField]
    private Button m_clickthroughButton;
    [SerializeField] private Animator m_boxAnim;
    [SerializeField] private Transform m_background;
    [SerializeField]
    private Image m_rewardIcon;
    [SerializeField]
    private Text m_rewardQuantityText;
    [SerializeField]
    private AudioClip m_sfxGiftOpen;
    [SerializeField]
    private Text m_titleText;
    [SerializeField]
    public BoxImages[] m_boxImagesArray;
    [SerializeField]
    private RawImage m_normalBoxImage;
    [SerializeField]
    private Image m_squishedImage;
    [SerializeField]
    private Image m_whiteGiftImage;
    [SerializeField]
    private ParticleSystem m_ghostSystem;
    #endregion

    private CollectionHudManager m_hudManager;
    private Transform m_coinTarget;
    private Transform m_heartTarget;
    private Animator m_heartCollectAnim;
    private Transform m_boostersTarget;
    private Animator m_boosterCollectAnim;
    private string m_rewardIconId = null;


    private RewardData m_reward;
    /// <summary>
    /// Index into m_reward.boosters of the reward currently shown; reaching Count means all rewards
    /// have been handed out.
    /// </summary>
    private int rewardPiece = 0;
    /// <summary>
    /// False until the first click opens the box.
    /// </summary>
    private bool popped = false;
    /// <summary>
    /// While true, clicks are ignored. RevealReward clears it once a reward is on screen, so a
    /// click cannot start a new fly-out mid-animation.
    /// </summary>
    private bool clickLock = false;
    private Transform scaleFrom = null;

    private event Action<string> m_closeEventWithNPC;
    private event Action m_closeEventWithoutNPC;

    public event Action<string> closeEventWithNPC
    {
        add
        {
            // A second listener is reported as an error but is still added, so both would run.
            if (m_closeEventWithNPC != null)
            {
                LogIt.Error(this, "Adding another listener to " + "closeEventWithNPC");
            }
            m_closeEventWithNPC += value;
        }
        remove { m_closeEventWithNPC -= value; }
    }

    public event Action closeEventWithoutNPC
    {
        add
        {
            if (m_closeEventWithoutNPC != null)
            {
                LogIt.Error(this, "Adding another listener to " + "closeEventWithoutNPC");
            }
            m_closeEventWithoutNPC += value;
        }
        remove { m_closeEventWithoutNPC -= value; }
    }

    public override void ClearListeners()
    {
        // Warns when owners left listeners attached, then drops them anyway before the base clears
        // its own.
        if (m_closeEventWithNPC != null || m_closeEventWithoutNPC != null)
        {
            LogIt.Warn(this, "Listeners still exist on ClearListeners");
        }
        m_closeEventWithNPC = null;
        m_closeEventWithoutNPC = null;
        base.ClearListeners();
    }

	private QuameVio.Lannodex.RewardSequenceType m_rewardSequenceType;

	#region Implementation of Monobehaviour
	protected void OnEnable()
	{
		// The listener is added on enable and removed on disable, so repeated enable cycles never
		// stack duplicate handlers.
		if (m_clickthroughButton)
		{
			m_clickthroughButton.onClick.AddListener(ClickThroughClicked);
		}
	}

	protected void OnDisable()
	{
		if (m_clickthroughButton)
		{
			m_clickthroughButton.onClick.RemoveListener(ClickThroughClicked);
		}
	}
	#endregion

	protected override void OnIntroStart()
	{
		base.OnIntroStart();
		if (!string.IsNullOrEmpty(m_rewardIconId))
		{
			m_rewardIcon.sprite = PapaQuestService.instance.GetIcon (m_rewardIconId);
		}

		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;

		// Parks the icon at the popup centre at zero scale, so the DOScale in RevealReward grows
		// it from nothing.
		m_rewardIcon.transform.position = transform.position;
		m_rewardIcon.transform.localScale = Vector3.zero;
		rewardPiece = 0;

		m_boxAnim.SetBool ("Open", false);

		popped = false;
		clickLock = false;
		// IAP, VIDEO_AD and OTHER show no title; any type not listed here falls through to the
		// QuestComplete text.
		if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.HEFTYSCHALLENGE)
		{
			m_titleText.text = Localization.GetText ("Challenge_Ended");

		} else if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.SEASONAL)
		{
			m_titleText.text = Localization.GetText ("SeasonalEventHeader_Complete");

		} else if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.MISSION)
		{
			m_titleText.text = Localization.GetText ("greatjob_text");

		} else if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.MINIMAP)
		{
			m_titleText.text = Localization.GetText ("MiniMap_Completed");

		} else if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.IAP || m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.VIDEO_AD)
		{
			m_titleText.text = string.Empty;

		} else if (m_rewardSequenceType == QuameVio.Lannodex.RewardSequenceType.OTHER)
		{
				m_titleText.text = string.Empty;
		} else
		{
			m_titleText.text = Localization.GetText ("QuestComplete");

		}

	}

	protected override void OnIntroEnd()
	{
		base.OnIntroEnd();
		PopIn();
	}
	/// <summary>
	/// Skips any outro tween and hides the popup at once. The outro start and end events still fire
	/// in order around the state changes, and movementTarget is reset for the next show.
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
	protected override void OnBackButton()
	{
		// The back button acts like a click only when the popup is fully shown and interactable,
		// never mid-transition.
		if (isOn && !isTransitioningIn && !isTransitioningOut && interactable)
		{
			ClickThroughClicked();
		}
	}

	public void Start(){
        transform.localScale = Vector3.one;
	}

	public void SetupPopup(RewardData data, RewardSequenceType _type, CollectionHudManager _hudManager, Transform _coinTarget, Transform _heartTarget, Animator _heartCollectAnim, Transform _boosterTarget, Animator _boosterAnim, string _rewardIconId)
	{
		m_hudManager = _hudManager;
		m_coinTarget = _coinTarget;
		m_heartTarget = _heartTarget;
		m_heartCollectAnim = _heartCollectAnim;
		m_boostersTarget = _boosterTarget;
		m_boosterCollectAnim = _boosterAnim;
		m_rewardIconId = _rewardIconId;
        m_reward = data;
		m_rewardSequenceType = _type;

        //find the right box:
        BoxImages targetBox = null;
        // There is no break, so with duplicate boxIds the last match wins; with no match the first
        // entry is the default.
        for(int i = 0; i < m_boxImagesArray.Length; i++) {
            if(m_boxImagesArray[i].boxId == m_rewardIconId) {
                targetBox = m_boxImagesArray[i];
            }
            
        }
        //fallback to default:
        if(targetBox == null) {
            targetBox = m_boxImagesArray[0];
        }
        //apply body texture, etc:
        if(targetBox != null) {
            m_normalBoxImage.texture = targetBox.normalTexture;
            m_squishedImage.sprite = targetBox.squishedTexture;
            m_whiteGiftImage.sprite = targetBox.whiteGiftTexture;

            //part of the particle system:
            m_ghostSystem.GetComponent<Renderer>().material.mainTexture = targetBox.ghostGiftTexture;
        }
	}

	private void PopIn()
	{
		m_background.gameObject.SetActive (true);
		interactable = true;
    }

    private void ClickThroughClicked()
	{
        LogIt.Mukul("Clicked");
        // The first click plays the open sound and animation and locks further clicks. Nothing in
        // this method reveals the first reward, so the lock holds until RevealReward is called.
        if (popped == false) {
            LogIt.Mukul("!popped");
            if (m_sfxGiftOpen != null) {
				AudioManager.instance.PlaySoundEffect(m_sfxGiftOpen);
			}

            m_boxAnim.SetBool("Open", true);
            popped = true;
            clickLock = true;
        } else {
            LogIt.Mukul("popped");
            if(clickLock == false){
                clickLock = true;
                // If rewards are left, the next one flies out. Once rewardPiece reaches Count, the
                // lock is released and the no-NPC close event fires, or an error is logged if
                // nobody listens.
                if(rewardPiece < m_reward.boosters.Count){
                    RewardSequence();
                } else {
                    clickLock = false;
                    if(m_closeEventWithoutNPC == null){
                        LogIt.Error(this, "No one noticed the close");
                    } else {
                        m_closeEventWithoutNPC();
                    }
                }
            }
        }
	}

    public void RevealReward(){
        // An NPC unlock is not shown as an icon; instead the popup raises the NPC close event with
        // that booster's NPCID.
        if (m_reward.boosters[rewardPiece].booster == BoosterType.NPCUnlock) {
            if (m_closeEventWithNPC == null) {
                LogIt.Error(this, "m_closeEventWithNPC is a secret");
            } else {
                m_closeEventWithNPC(m_reward.boosters[rewardPiece].NPCID);
            }
        } else {
            m_rewardIcon.transform.position = transform.position;
            m_rewardIcon.transform.localScale = Vector3.zero;
            m_rewardIcon.sprite = PapaQuestService.instance.GetIcon (m_reward.boosters[rewardPiece].booster.ToString());
            m_rewardQuantityText.text = "x" + Localization.ConvertInt (m_reward.boosters[rewardPiece].quantity);
            // The quantity label shows only above one, so 3 displays "x3" and a single item shows
            // no count.
            if (m_reward.boosters[rewardPiece].quantity > 1) {
				m_rewardQuantityText.gameObject.SetActive(true);
			} else {
				m_rewardQuantityText.gameObject.SetActive(false);
			}
            m_rewardIcon.transform.DOScale (Vector3.one, 0.3f)
                .SetEase (Ease.OutBack);
        }
        // Releasing the lock here, in both branches, is what lets the next click continue the
        // sequence.
        clickLock = false;
    }

    public void RewardSequence(){
        m_rewardQuantityText.gameObject.SetActive(false);
        // Only these booster types fly to a HUD target and trigger its burst on arrival; other
        // types just shrink in place.
        switch(m_reward.boosters[rewardPiece].booster){
			case BoosterType.RainbowBubble:
            case BoosterType.QueueExtend:
            case BoosterType.SuperFill:
            case BoosterType.MoreBubbles:
                m_rewardIcon.transform.DOMove(m_boostersTarget.position, 0.5f)
                    .SetEase (Ease.InBack)
                    .OnComplete (BoosterBurst);
                break;
            case BoosterType.CoinsSingle:
                m_rewardIcon.transform.DOMove(m_coinTarget.position, 0.5f)
                    .SetEase (Ease.InBack)
                    .OnComplete (CoinBurst);
                break;
            case BoosterType.ExtraHearts:
                m_rewardIcon.transform.DOMove(m_heartTarget.position, 0.5f)
                    .SetEase (Ease.InBack)
                    .OnComplete (HeartBurst);
                break;
        }
        // The shrink runs alongside the move over the same 0.5 seconds.
        var squish = m_rewardIcon.transform.DOScale(Vector3.zero, 0.5f)
            .SetEase (Ease.InBack);;

        // The counter is incremented before the check. With 2 boosters, the first call sets
        // rewardPiece to 1 and the shrink then reveals boosters[1]. The second call sets it to 2,
        // and the shrink fires the close event instead.
        rewardPiece++;
        if(rewardPiece < m_reward.boosters.Count){
            squish.OnComplete(() => RevealReward());
        } else if (m_closeEventWithoutNPC != null) {
			squish.OnComplete (() => { m_closeEventWithoutNPC (); });
		}
    }

    public void CoinBurst(){
        m_hudManager.PlayCoinCollectAnim();
    }

    public void HeartBurst(){
        m_heartCollectAnim.SetTrigger("Hit");
    }

    public void BoosterBurst(){
        m_boosterCollectAnim.SetTrigger("Hit");
    }
	
}
