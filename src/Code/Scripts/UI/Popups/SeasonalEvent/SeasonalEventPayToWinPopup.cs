/*
 * Popup that shows the current seasonal event's progress, countdown and pay-to-win cost, and hands
 * the buy action to an outside listener. Init must run first: it caches the event state, sets the
 * icons and the cost text, and starts an asynchronous sprite load. Update then refreshes the
 * progress and timer text every frame, but only while that cached state is non-null. A button
 * click goes through OnPayToWinClicked to the WinFill event, and ClearListeners empties that
 * event.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class SeasonalEventPayToWinPopup : ClosePopup
{
    /// <summary>
    /// Public wrapper over the private event. It logs an error when a second handler is added but
    /// still adds it, so several handlers can end up firing on one click.
    /// </summary>
    public event System.Action WinFill {
        add {
            if (m_winFill != null)
            {
                LogIt.Error(this, "Adding another listener to WinFill");
            }
            m_winFill += value;
        }
        remove {
            m_winFill -= value;
        }
    }
    event Action m_winFill;

    [SerializeField] private Button m_PayToWinButton;
    [SerializeField] private Text m_progressText;
    [SerializeField] private Image m_objectiveIcon;
    [SerializeField] private Image m_rewardIcon;
    [SerializeField] private Text m_buttonAmountText;
    [SerializeField] private Text m_timerText;
    [SerializeField] private Color m_timerTextColor;
    [SerializeField] private Color m_timerTextAlertColor;
    [SerializeField] private ImageFillMeter m_progressMeter;
    [SerializeField] private Image m_secondaryArtImage;

    private ActiveSeasonalEvent m_activeSeasonalEvent;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_PayToWinButton)
            m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
    }

    protected override void Update()
    {
        if(m_activeSeasonalEvent != null)
        {
            m_PayToWinButton.gameObject.SetActive(true);
            // Shows progress against the target amount: progress 3 with an amount of 10 gives
            // "3/10".
            m_progressText.text = "" + m_activeSeasonalEvent.progress + "/" + ActiveSeasonalEvent.seasonalEventData.amount;
            m_timerText.text = Localization.GetText("EndsHefty") + ":" + m_activeSeasonalEvent.TimeRemainingText();
            // With under five hours left, such as 4h30m, the timer switches to the alert color. A
            // null time remaining keeps the normal color.
            if (ActiveSeasonalEvent.timeRemaining != null && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
            {
                m_timerText.color = m_timerTextAlertColor;
            }
            else
            {
                m_timerText.color = m_timerTextColor;
            }
            if (m_timerText.text == string.Empty)
            {
                m_timerText.text = "EXPIRED";
            }
        }
    }

    public override void ClearListeners()
    {
        if (m_winFill != null)
            LogIt.Warn(this, "Listeners still exist on ClearListeners");
        m_winFill = null;
        base.ClearListeners();
    }

    public void Init()
    {
        m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
        // The meter starts from the progress the user has already viewed, not from the current
        // progress.
        m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());
        if(!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
        {
            m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);
        }
        if(!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.rewardIcon))
        {
            m_rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.rewardIcon);
        }
        if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId))
        {
            // The secondary art arrives later through HandleSpriteLoaded. A null sprite leaves the
            // existing image unchanged.
            ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, HandleSpriteLoaded);
        }
        m_buttonAmountText.text = "" + Localization.ConvertInt(m_activeSeasonalEvent.PayToWinCost());
    }

    private void HandleSpriteLoaded(Sprite sprite)
    {
        if (sprite != null)
        {
            m_secondaryArtImage.sprite = sprite;
        }
    }

    /// <summary>
    /// Virtual, so subclasses can replace the click handling. With no listener attached, it logs an
    /// error and does nothing.
    /// </summary>
    virtual protected void OnPayToWinClicked()
    {
        if (m_winFill == null)
        {
            LogIt.Error(this, "Want to fill the win but no one noticed");
            return;
        }
        m_winFill();
    }
}
