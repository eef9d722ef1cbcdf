/*
 * Drives a HUD widget for a timed quest. It reads the current quest from m_papaQuestService and
 * chains popups for the tutorial, the quest details, paying coins to finish, expiry with a paid
 * extension, the reward sequence and a congratulations screen. Each popup is fetched by name, gets
 * this object's handlers detached and then attached so they never stack, and calls back here when
 * it closes. One stored done callback is overwritten by Init and PopQuestPopupIfReady and fired
 * when a flow settles. Update repaints the countdown every frame.
 */
using System;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
  public class PapaQuestHUD : MonoBehaviour
  {
    [SerializeField]
    private PapaQuestService m_papaQuestService;
    [SerializeField]
    private CollectionHudManager m_hudManager;
    [SerializeField]
    private Transform m_visualElements;
    [SerializeField]
    private Transform m_timerBar;
    [SerializeField]
    private Text m_timerText;
    [SerializeField]
    private GradientColor m_timerTextGrade;
    [SerializeField]
    private Outline m_timerTextOutline;
    [SerializeField]
    private Color m_timerTextTopColor;
    [SerializeField]
    private Color m_timerTextBottomColor;
    [SerializeField]
    private Color m_timerTextOutColor;
    [SerializeField]
    private Color m_timerTextTopAlertColor;
    [SerializeField]
    private Color m_timerTextBottomAlertColor;
    [SerializeField]
    private Color m_timerTextOutAlertColor;
    [SerializeField]
    private Image m_rewardIcon;
    [SerializeField]
    private GameObject m_completeText;
    [SerializeField]
    private Animator m_GlowAndBurstAnim;

    /// <summary>
    /// Set in Start. The static Initialize and PopQuestIntro route through it; while it is null
    /// they just run the done callback, so callers are not left waiting.
    /// </summary>
    private static PapaQuestHUD instance;
    /// <summary>
    /// Copied from the service's hasCompletedQuest by CheckIfComplete and forced true after a
    /// successful coin payment. While true, Update shows the complete text instead of the timer and
    /// OnClick goes to rewards.
    /// </summary>
    private bool completed;
    /// <summary>
    /// Set by OpenPayToWinPopup just before it closes the quest popup, so CloseQuestPopup opens the
    /// pay-to-advance popup instead of firing the done callback. It is cleared right after.
    /// </summary>
    private bool payingToWin;
    /// <summary>
    /// Reset each time the coin shop opens and set by a successful purchase, so closing the shop
    /// can tell whether to request the closed-without-purchase message.
    /// </summary>
    private bool didMakePurchaseInCoinStore;
    private bool questRewardPaid;

    /// <summary>
    /// Set after paying to finish. On the next Init that finds a quest, it makes Init hand over to
    /// PopQuestPopupIfReady instead of firing the callback itself; PopQuestPopupIfReady clears it.
    /// </summary>
    private bool m_isLastQuestPaidToWin;

    private IPopupService PopupService
    {
      get
      {
        return NewPopupService.Instance;
      }
    }

    private LannodexSaveService SaveService
    {
      get
      {
        return LannodexSaveService.Instance;
      }
    }

    private ActivePapaQuest quest { get; set; }

    /// <summary>
    /// Starts at zero scale, so the HUD stays invisible until GrowToExist or PopQuestPopupIfReady
    /// scales it up. With no saved quest it asks the service to roll one; the quest field stays
    /// null until Init or PopQuestPopupIfReady reads it again, so Update draws nothing meanwhile.
    /// </summary>
    public void Start()
    {
      transform.localScale = Vector3.zero;
      instance = this;
      quest = m_papaQuestService.GetCurrentQuestState();
      transform.localScale = Vector3.zero;
      if (quest == null)
      {
        m_papaQuestService.RerollQuest(null);
      } else
      {
        CheckIfComplete();
      }
    }

    public void Update()
    {
      if (quest != null)
      {
        if (completed)
        {
          m_timerBar.gameObject.SetActive(false);
          m_completeText.SetActive(true);
        } else
        {
          m_timerText.text = quest.TimeRemainingText();
          // Example: 4 h 59 min left gives TotalHours of about 4.98, which is below 5.0, so the
          // alert colors go on the text, its gradient and its outline. At exactly 5 hours the
          // normal colors are used.
          if (quest.TimeRemaining().TotalHours < 5.0)
          {
            m_timerText.color = m_timerTextTopAlertColor;
            m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
            m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
            m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
          } else
          {
            m_timerText.color = m_timerTextTopColor;
            m_timerTextGrade.firstColor = m_timerTextTopColor;
            m_timerTextGrade.secondColor = m_timerTextBottomColor;
            m_timerTextOutline.effectColor = m_timerTextOutColor;
          }
          // An empty remaining-time text is replaced with the localized "Expired" label.
          if (m_timerText.text == string.Empty)
          {
            m_timerText.text = Localization.GetText("Expired", null);
          }
        }
      }
    }

    /// <summary>
    /// Holds one callback, not a list, so each assignment drops the previous caller's callback.
    /// Firing does not clear it, so a later dispatch runs the same callback again.
    /// </summary>
    private event Action m_papaQuestInitCompleteCallback;

    private void DispatchInitCompleteEvent()
    {
      if (m_papaQuestInitCompleteCallback != null)
        m_papaQuestInitCompleteCallback();
    }

    /// <summary>
    /// Static entry point: runs Init on the live HUD and then reloads the completed flag from the
    /// service. With no HUD it calls the callback straight away.
    /// </summary>
    public static void Initialize(Action doneCallback)
    {
      if (instance != null)
      {
        instance.Init(doneCallback);
        instance.CheckIfComplete();
      }
      else if (doneCallback != null)
        doneCallback();
    }

    /// <summary>
    /// Static entry point for the intro flow, with the same fallback as Initialize when no HUD
    /// exists.
    /// </summary>
    public static void PopQuestIntro(Action doneCallback)
    {
      if (instance != null)
      {
        instance.PopQuestPopupIfReady(doneCallback);
      }
      else if (doneCallback != null)
        doneCallback();
    }

    /// <summary>
    /// Has three outcomes. Without a service, it hides everything, fires the callback and
    /// deactivates itself. With no quest, it hides the visuals and rolls a new quest, deactivating
    /// only if the roll still left none. With a quest, it shows the visuals and, after a paid win,
    /// defers to PopQuestPopupIfReady, which fires the callback itself.
    /// </summary>
    public void Init(Action doneCallback = null)
    {
      m_papaQuestInitCompleteCallback = doneCallback;
      if (m_papaQuestService == null)
      {
        LogIt.Error(this, "null m_papaQuestService");
        if (m_visualElements != null && m_visualElements.gameObject != null)
        {
          m_visualElements.gameObject.SetActive(false);
        }
        DispatchInitCompleteEvent();
        gameObject.SetActive(false);
      } else
      {
        quest = m_papaQuestService.GetCurrentQuestState();
        // Kept at zero scale here; the later popup flow decides when the HUD grows in.
        transform.localScale = Vector3.zero;
        if (quest == null)
        {
          m_visualElements.gameObject.SetActive(false);
          m_papaQuestService.RerollQuest(null);
          if (m_papaQuestService.GetCurrentQuestState() == null)
          {
            gameObject.SetActive(false);
          }
        } else
        {
          m_visualElements.gameObject.SetActive(true);
          if (m_isLastQuestPaidToWin)
          {
            PopQuestPopupIfReady(doneCallback);
            return;
          }
        }
        DispatchInitCompleteEvent();
      }
    }

    /// <summary>
    /// Reloads the quest and reports done at once if there is none. When the service reports no
    /// completed quest, no mission updates and no mission in progress, the HUD hides and
    /// deactivates. Otherwise the service shows its state and records the progress as viewed. The
    /// HUD then resets its flags and visuals and picks the tutorial, a plain idle show, or a
    /// grow-in with the quest popup.
    /// </summary>
    public void PopQuestPopupIfReady(Action doneCallback = null)
    {
      m_papaQuestInitCompleteCallback = doneCallback;
      quest = m_papaQuestService.GetCurrentQuestState();
      if (quest == null)
      {
        DispatchInitCompleteEvent();
        return;
      }
      if (!m_papaQuestService.hasCompletedQuest && !m_papaQuestService.hasMissionUpdates && !m_papaQuestService.missionIsInProgress)
      {
        m_visualElements.gameObject.SetActive(false);
        DispatchInitCompleteEvent();
        gameObject.SetActive(false);
        return;
      }
      m_papaQuestService.DisplayCurrentState();
      m_papaQuestService.UpdateUserViewedProgress();
      // The failure popup opens only when the quest is unfinished (ratio below 1), time is up and
      // no other popup is active. The method carries on afterwards, so the branches below still
      // run.
      if (quest.GetProgressRatio() < 1f && quest.TimeRemaining().TotalSeconds <= 0.0 && PopupService.activePopup == null)
      {
        PopQuestFailedPopup();
      }
      // These resets also run for a completed quest, so completed stays false until
      // CheckIfComplete runs again.
      questRewardPaid = false;
      completed = false;
      m_isLastQuestPaidToWin = false;
      m_timerBar.gameObject.SetActive(true);
      m_completeText.SetActive(false);
      m_visualElements.gameObject.SetActive(true);
      if (ActivePapaQuest.quest != null && !string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
      {
        m_rewardIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.rewardIcon);
      }
      // On the first visit the tutorial comes first. Its close path grows the HUD and reaches
      // OnClick through CloseFtuePopup, so the callback is not fired here.
      if (!m_papaQuestService.HasUserViewedFTUE())
      {
        PopFTUE();
      } else if (quest.playerHasSeen)
      {
        transform.localScale = Vector3.one;
        m_GlowAndBurstAnim.SetTrigger("Idle");
        DispatchInitCompleteEvent();
      } else
      {
        // For an unseen quest the HUD animates in and calls OnClick, whose guards pick the next
        // popup; on the quest-popup path the callback fires when that popup closes.
        GrowToExist();
        m_GlowAndBurstAnim.SetTrigger("Glow");
        OnClick();
      }
    }

    /// <summary>
    /// Base duration in seconds for the close tweens. The shrink takes twice this, the dip and rise
    /// take half each, and the move to the HUD takes exactly this; with 0.5 the shrink lasts 1 s.
    /// </summary>
    public float popupSpeed = 0.5f;

    /// <summary>
    /// Open the FTUE pop up.
    /// </summary>
    [ContextMenu("Test FTUE")]
    public void PopFTUE()
    {
      var popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");
      popup.CloseEvent -= new Action(CloseFtuePopupAnimation);
      // Removed before being added, so reopening the tutorial never leaves two subscriptions.
      popup.CloseEvent += new Action(CloseFtuePopupAnimation);
      PopupService.OpenAndCloseOthers(popup);
      // Marked as viewed when the popup opens rather than when it closes.
      m_papaQuestService.UserViewedFTUE();
      m_visualElements.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Play the close animation for the FTUE popup
    /// </summary>
    public void CloseFtuePopupAnimation()
    {
      // Make visual elements active just in case the CloseFtuePopup()
      // leaves a bit early
      this.m_visualElements.gameObject.SetActive(true);

      // Get the popup
      ClosePopup popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");
      // Without the popup no tween can run, so the close is forced directly. Otherwise the tweens
      // below play on the popup's second child: the shrink ends in CloseFtuePopup and the move
      // toward the HUD ends in GrowToExist.
      if(popup == null)
      {
        LogIt.Error(this, "Unable to get FtuePapaQuests popup.");

        // Close manually and force close
        this.CloseFtuePopup();
        return;
      }

      // 1. blend popup down
      popup.transform.GetChild(1).DOScale(Vector3.zero, popupSpeed * 2f).OnComplete(new TweenCallback(this.CloseFtuePopup)).SetAutoKill();
      // 2. jiggle popup vertically
      popup.transform.GetChild(1).DOBlendableMoveBy(-Vector3.up * 3f, popupSpeed * .5f).SetEase(Ease.OutCirc).SetAutoKill();
      // 3. jiggle popup vertically
      popup.transform.GetChild(1).DOBlendableMoveBy(Vector3.up * 3f, popupSpeed * .5f).SetEase(Ease.InCirc).SetDelay(popupSpeed * .5f).SetAutoKill();
      // 4. blend popup to spot.
      popup.transform.GetChild(1).DOBlendableMoveBy(transform.position - popup.transform.GetChild(1).position, popupSpeed)
                                 .OnComplete(new TweenCallback(this.GrowToExist)).SetAutoKill();
    }
    
    /// <summary>
    /// Close the FTUE popup
    /// </summary>
    public void CloseFtuePopup()
    {
      ClosePopup popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");
      if(popup == null)
      {
        LogIt.Error(this, "null popup when trying to CloseFtuePopup");
        // Just move on, close the popup
        OnClick();
        return;
      }
      
      // Detached here so the handler does not remain on the popup for its next opening.
      popup.CloseEvent -= new Action(CloseFtuePopupAnimation);
      PopupService.ClosePopup(popup);

      // Reset the scale and position
      popup.transform.GetChild(1).transform.localScale = Vector3.one;
      // Restores the child's scale and position, because the close tweens left it shrunk and moved
      // away.
      popup.transform.GetChild(1).transform.localPosition = Vector3.zero;
      
      // The animator is switched to pop-in and glow before OnClick opens the quest popup.
      m_GlowAndBurstAnim.SetBool("Idle", false);
      m_GlowAndBurstAnim.SetTrigger("PopIn");
      m_GlowAndBurstAnim.SetTrigger("Glow");
      OnClick();
    }

    /// <summary>
    /// Pops the rewards.
    /// </summary>
    /// <param name="CloseEventCallback">Close event callback.</param>
    [ContextMenu("Test Rewards")]
    public void PopRewards(Action CloseEventCallback)
    {
      // Both the service and a reward are required. If either is missing the method logs and
      // returns without ever running CloseEventCallback.
      if (m_papaQuestService == null)
      {
        LogIt.Error(this, "null m_papaQuestService when we want to PopRewards");
        return;
      }
      RewardData reward = m_papaQuestService.GetReward();
      if (reward == null)
      {
        LogIt.Error(this, "OnClick cannot show null reward");
        return;
      }
      this.m_visualElements.gameObject.SetActive(false);
      // Stored so that CloseQuestPopup can run it once and then clear it.
      InitialPapasRewardSequenceEventDone = CloseEventCallback;
      // When the reward sequence ends, control passes to HandleRewardSequenceDone.
      m_hudManager.rewardSequenceHud.PopRewards(reward, RewardSequenceType.PAPAQUEST, ActivePapaQuest.quest.rewardIcon, quest.paidToWin, HandleRewardSequenceDone);
    }
    
    private Action InitialPapasRewardSequenceEventDone;

    /// <summary>
    /// Runs in order: save, clear the finished quest state, free unused assets, then show the
    /// congratulations popup, whose close leads to a reroll.
    /// </summary>
    private void HandleRewardSequenceDone()
    {
      SaveService.Save(true);
      m_papaQuestService.ClearCurrentState();
      // Unload unused image resources.
      Resources.UnloadUnusedAssets();
      PopCongrats();
    }
    
    /// <summary>
    /// Open the congrats popup.
    /// </summary>
    [ContextMenu("Test Congrats")]
    public void PopCongrats()
    {
      ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
      
      // Work around for random errors getting the popup
      // (This really shouldn't be null, but alas it is.)
      if(popup == null)
      {
        LogIt.Error(this, "Error getting PapaQuestCongratsPopup. Making a workaround for this");
        // Just move on, close the popup
        CloseCongratsPopup();
        return;
      }
      
      // Detach-then-attach keeps exactly one subscription across repeated openings.
      popup.CloseEvent -= new Action(CloseCongratsPopupAnimation);
      popup.CloseEvent += new Action(CloseCongratsPopupAnimation);
      
      // Reset transform
      popup.transform.GetChild(1).transform.localScale = Vector3.one;
      // Resets the child before opening, since an earlier close tween leaves it shrunk or moved.
      popup.transform.GetChild(1).transform.localPosition = Vector3.zero;
      
      PopupService.OpenAndCloseOthers(popup);
    }
    
    /// <summary>
    /// Play the close animation for the Quest Congrats popup
    /// </summary>
    public void CloseCongratsPopupAnimation()
    {
      // Get the popup
      ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
      if(popup == null)
      {
        LogIt.Error(this, "Error getting PapaQuestCongratsPopup popup");
        // Just move on, close the popup
        CloseCongratsPopup();
        return;
      }
      // Detached first so this animation runs once per opening.
      popup.CloseEvent -= new Action(CloseCongratsPopupAnimation);

      // 1. blend popup down
      popup.transform.GetChild(1).DOScale(Vector3.zero, popupSpeed * 2f).OnComplete(new TweenCallback(this.CloseCongratsPopup)).SetAutoKill();
      // 2. jiggle popup vertically
      popup.transform.GetChild(1).DOBlendableMoveBy(-Vector3.up * 3f, popupSpeed * .5f).SetEase(Ease.OutCirc).SetAutoKill();
      // 3. jiggle popup vertically
      popup.transform.GetChild(1).DOBlendableMoveBy(Vector3.up * 3f, popupSpeed * .5f).SetEase(Ease.InCirc).SetDelay(popupSpeed * .5f).SetAutoKill();
      // 4. blend popup to spot.
      popup.transform.GetChild(1).DOBlendableMoveBy(transform.position - popup.transform.GetChild(1).position, popupSpeed)
                                 .OnComplete(new TweenCallback(this.GrowToExist)).SetAutoKill();
    }
    
    /// <summary>
    /// Close the Quest Congrats popup
    /// </summary>
    public void CloseCongratsPopup()
    {
      // Runs after the congrats shrink tween ends, or directly when the popup can't be fetched. It
      // rolls a fresh quest, re-runs Init with the stored callback and reloads the completed flag.
      ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
      if (popup != null)
      {
        popup.CloseEvent -= new Action(CloseCongratsPopupAnimation);
        PopupService.ClosePopup(popup);
      }
      Reroll();
      Init(m_papaQuestInitCompleteCallback);
      CheckIfComplete();
    }
    
    /// <summary>
    /// The guard order decides the result. Nothing happens while scrolling is disabled; a completed
    /// quest goes to rewards; expired time opens the failure popup; a paid-to-win quest does
    /// nothing. Otherwise the quest is marked seen, saved and shown. Example: paying to win sets
    /// completed, so the OnClick that follows opens PopRewards.
    /// </summary>
    public void OnClick()
    {
      if (!m_hudManager.IsScrollEnabled)
      {
        return;
      }
      if (completed)
      {
        PopRewards(null);
        return;
      }
      if (quest.TimeRemaining().TotalSeconds <= 0.0)
      {
        PopQuestFailedPopup();
        return;
      }
      if (quest.paidToWin)
      {
        return;
      }
      if (m_GlowAndBurstAnim == null)
      {
        LogIt.Error(this, "null m_GlowAndBurstAnim");
      } else
      {
        m_GlowAndBurstAnim.SetBool("Glow", false);
        m_GlowAndBurstAnim.SetTrigger("Idle");
      }
      quest.playerHasSeen = true;
      m_papaQuestService.SetCurrentQuestState(quest, false);
      PopQuestPopup();
    }
    
    public void PopQuestPopup()
    {
      PapaQuestPopup questPopup = PopupService.GetPopup<PapaQuestPopup>("PapaQuestPopup");
      questPopup.CloseEvent -= new Action(CloseQuestPopup);
      questPopup.CloseEvent += new Action(CloseQuestPopup);
      questPopup.PayToWin -= new Action(OpenPayToWinPopup);
      questPopup.PayToWin += new Action(OpenPayToWinPopup);
      // The popup's movement target starts at the HUD's position at 0.0001 scale before Init runs.
      questPopup.movementTarget.position = transform.position;
      questPopup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
      questPopup.Init();
      PopupService.OpenAndCloseOthers(questPopup);
    }
    
    /// <summary>
    /// Runs when the player closes the popup and also from OpenPayToWinPopup. With payingToWin set
    /// it opens the pay-to-advance popup and clears the flag; otherwise it fires the done callback.
    /// Any stored reward-sequence callback runs last, once.
    /// </summary>
    public void CloseQuestPopup()
    {
      PapaQuestPopup questPopup = PopupService.GetPopup<PapaQuestPopup>("PapaQuestPopup");
      questPopup.CloseEvent -= new Action(CloseQuestPopup);
      questPopup.PayToWin -= new Action(OpenPayToWinPopup);
      PopupService.ClosePopup(questPopup);
      if (payingToWin)
      {
        PopPayToWinPopup();
        payingToWin = false;
      } else
      {
        DispatchInitCompleteEvent();
      }
      if (InitialPapasRewardSequenceEventDone != null)
      {
        InitialPapasRewardSequenceEventDone();
        InitialPapasRewardSequenceEventDone = null;
      }
    }
    
    public void OpenPayToWinPopup()
    {
      // Set before closing so that CloseQuestPopup switches to the pay popup.
      payingToWin = true;
      CloseQuestPopup();
    }
    
    public void PopPayToWinPopup()
    {
      PapaQuestPayToAdvancePopup payWinPopup = PopupService.GetPopup<PapaQuestPayToAdvancePopup>("PapaQuestPaytoAdvancePopup");
      payWinPopup.CloseEvent -= new Action(QuitPayToWinPopup);
      payWinPopup.CloseEvent += new Action(QuitPayToWinPopup);
      payWinPopup.WinFill -= new Action(OnPayToWinClicked);
      payWinPopup.WinFill += new Action(OnPayToWinClicked);
      payWinPopup.Init();
      PopupService.OpenAndCloseOthers(payWinPopup);
    }
    
    public void OnPayToWinClicked()
    {
      // The coin spend is the gate. On success the quest is filled, flagged as paid and completed,
      // and saved; the pay popup closes and OnClick then opens rewards because completed is true.
      // The analytics event is sent after that. On failure, the no-coins message is requested and
      // the coin shop opens.
      if (m_papaQuestService.SpendCoins(quest.PayToWinCost(), CoinEffector.BUYPAPACOMPLETION))
      {
        // Example: a target amount of 50 sets progress to 50.
        quest.progress = ActivePapaQuest.quest.amount;
        quest.paidToWin = true;
        completed = true;
        m_isLastQuestPaidToWin = true;
        m_papaQuestService.SetCurrentQuestState(quest, true);
        ClosePayToWinPopup();
        OnClick();
        Sony.Analytics.Quest_Event(QuestEffector.PAYWIN, quest, string.Empty);
      } else
      {
        Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);
        OpenAndSendToFrontCoinShopPopup();
      }
    }
    
    public void QuitPayToWinPopup()
    {
      // Leaving the pay popup without paying returns to the quest popup.
      ClosePayToWinPopup();
      PopQuestPopup();
    }
    
    public void ClosePayToWinPopup()
    {
      PapaQuestPayToAdvancePopup payWinPopup = PopupService.GetPopup<PapaQuestPayToAdvancePopup>("PapaQuestPaytoAdvancePopup");
      payWinPopup.CloseEvent -= new Action(QuitPayToWinPopup);
      payWinPopup.WinFill -= new Action(OnPayToWinClicked);
      PopupService.ClosePopup(payWinPopup);
    }
    
    [ContextMenu("Test Failure")]
    public void PopQuestFailedPopup()
    {
      PapaQuestFailedPopup failedPopup = PopupService.GetPopup<PapaQuestFailedPopup>("PapaQuestPopupFailed");
      // Unlike most popup fetches here, a null result is checked, logged and skipped.
      if (failedPopup == null)
      {
        LogIt.Error(this, "null popup in PopQuestFailedPopup");
        return;
      }
      failedPopup.movementTarget.position = transform.position;
      failedPopup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
      failedPopup.CloseEvent -= new Action(AbortQuestFailedPopup);
      failedPopup.CloseEvent += new Action(AbortQuestFailedPopup);
      failedPopup.Extend -= new Action(ExtendTimerClicked);
      failedPopup.Extend += new Action(ExtendTimerClicked);
      failedPopup.Init();
      PopupService.OpenAndCloseOthers(failedPopup);
    }
    
    public void CloseQuestFailedPopup()
    {
      PapaQuestFailedPopup failedPopup = PopupService.GetPopup<PapaQuestFailedPopup>("PapaQuestPopupFailed");
      failedPopup.CloseEvent -= new Action(AbortQuestFailedPopup);
      failedPopup.Extend -= new Action(ExtendTimerClicked);
      PopupService.ClosePopup(failedPopup);
    }
    
    public void ExtendTimerClicked()
    {
      // After a successful spend, the service adds the configured extension hours. The local quest
      // is then reloaded so the timer reads the new end, and the failure popup closes. Without
      // enough coins, the coin shop opens instead.
      if (m_papaQuestService.SpendCoins(quest.ExtentionCost(), CoinEffector.BUYPAPAEXTENTION))
      {
        if (ActivePapaQuest.quest == null)
        {
          LogIt.Error(this, "ExtendTimerClicked has null quest");
        } else
        {
          m_papaQuestService.ExtendTime(ActivePapaQuest.quest.extentionHours);
        }
        quest = m_papaQuestService.GetCurrentQuestState();
        Sony.Analytics.Quest_Event(QuestEffector.EXTEND, quest, string.Empty);
        CloseQuestFailedPopup();
      } else
      {
        Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);
        OpenAndSendToFrontCoinShopPopup();
      }
    }

    /// <summary>
    /// Giving up reports the failure, rolls a new quest and re-runs the intro flow with the stored
    /// callback.
    /// </summary>
    public void AbortQuestFailedPopup()
    {
      quest = m_papaQuestService.GetCurrentQuestState();
      Sony.Analytics.Quest_Event(QuestEffector.FAIL, quest, string.Empty);
      CloseQuestFailedPopup();
      Reroll();
      PopQuestPopupIfReady(m_papaQuestInitCompleteCallback);
    }
    
    private void OpenAndSendToFrontCoinShopPopup()
    {
      CoinStorePopup popup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");
      popup.CloseEvent -= new Action(HandleCoinCloseEvent);
      popup.CloseEvent += new Action(HandleCoinCloseEvent);
      popup.PurchaseSuccessful -= new Action<string>(HandleCoinPurchaseSuccessfulEvent);
      popup.PurchaseSuccessful += new Action<string>(HandleCoinPurchaseSuccessfulEvent);
      // The inventory comes from a scene search; a null result is logged but still assigned to the
      // popup.
      MivilinInventory mivilinInventory = UnityEngine.Object.FindObjectOfType<MivilinInventory>();
      if (mivilinInventory == null)
      {
        LogIt.Error(this, "null inventory");
      }
      popup.inventory = mivilinInventory;
      // Opened at the front of the queue, unlike the other popups here, which use
      // OpenAndCloseOthers.
      PopupService.OpenAndGoToFrontOfQueue(popup);
      // Reset after opening; only a successful purchase sets it again before the shop closes.
      didMakePurchaseInCoinStore = false;
    }
    
    private void HandleCoinPurchaseSuccessfulEvent(string thingPurchased)
    {
      // Set before closing, so the closed-without-purchase message is not requested.
      didMakePurchaseInCoinStore = true;
      CloseCoinShopPopup();
    }
    
    private void HandleCoinCloseEvent()
    {
      CloseCoinShopPopup();
    }
    
    private void CloseCoinShopPopup()
    {
      CoinStorePopup popup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");
      popup.CloseEvent -= new Action(HandleCoinCloseEvent);
      popup.PurchaseSuccessful -= new Action<string>(HandleCoinPurchaseSuccessfulEvent);
      PopupService.ClosePopup(popup);
      if (!didMakePurchaseInCoinStore)
      {
        Sony.IAM.Request("iam.shop.closedWithoutPurchase", null, null, null);
      }
    }
    
    public void CheckIfComplete()
    {
      // Called after Start, Initialize and the congrats close, but not by PopQuestPopupIfReady,
      // which clears the flag.
      completed = m_papaQuestService.hasCompletedQuest;
    }

    /// <summary>
    /// Grow the HUD into existence.
    /// </summary>
    [ContextMenu("Grow HUD into existance")]
    public void GrowToExist()
    {
      // Restarts from zero so the full bounce plays on every call, reaching full scale after one
      // second.
      transform.localScale = Vector3.zero;
      transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutBounce);
    }
    
    /// <summary>
    /// Resets current quest.  Clears all progress done toward it.
    /// </summary>
    [ContextMenu("Reroll Papa Quest")]
    public void Reroll()
    {
      // Delegates to the service; the HUD's own quest field is refreshed later by Init or
      // PopQuestPopupIfReady.
      m_papaQuestService.RerollQuest(null);
    }
    
    [ContextMenu("90% Papa Quest")]
    public void CheatAlmostWin()
    {
      ActivePapaQuest currentQuestState = m_papaQuestService.GetCurrentQuestState();
      // Leaves one step to go, for example 49 of a 50 target, and saves without the flag used
      // after paying.
      currentQuestState.progress = ActivePapaQuest.quest.amount - 1;
      m_papaQuestService.SetCurrentQuestState(currentQuestState, false);
    }
  }
}
