/*
 * Shows the current quest's progress, countdown timer, objective and reward icons and
 * pay-to-advance cost, and hands a button press to whoever subscribes to WinFill. Init must run
 * first to fetch the service and quest state. After that, Update refreshes the progress and timer
 * text every frame while a quest is held. The button listener is added on enable and removed on
 * disable, and ClearListeners drops any WinFill subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

public class PapaQuestPayToAdvancePopup : ClosePopup
{
  [SerializeField]
  private Button m_PayToWinButton;
  [SerializeField]
  private Text m_progressText;
  [SerializeField]
  private Image m_objectiveIcon;
  [SerializeField]
  private Image m_rewardIcon;
  [SerializeField]
  private Text m_buttonAmountText;
  [SerializeField]
  private Text m_timerText;
  [SerializeField]
  private Color m_timerTextColor;
  [SerializeField]
  private Color m_timerTextAlertColor;

  [SerializeField]
  private ImageFillMeter m_progressMeter;

  private PapaQuestService m_papaQuestService;
  private ActivePapaQuest quest;

  /// <summary>
  /// A second subscriber only triggers an error log and is still added, so both would run on a
  /// click.
  /// </summary>
  public event Action WinFill
  {
    add
    {
      if (m_winFill != null)
      {
        LogIt.Error(this, "Adding another listener to WinFill");
      }
      m_winFill += value;
    }
    remove
    {
      m_winFill -= value;
    }
  }
  
  private event Action m_winFill;
  
  protected override void OnEnable()
  {
    base.OnEnable();
    m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
  }

  protected override void OnDisable()
  {
    base.OnDisable();
    // The Unity object test skips removal if the button has already been destroyed.
    if (m_PayToWinButton)
    {
      m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
    }
  }

  protected override void Update()
  {
    if (quest != null)
    {
      m_PayToWinButton.gameObject.SetActive(true);
        
      // For example, progress 3 with a quest amount of 10 shows "3/10". The amount comes from the
      // static ActivePapaQuest.quest, not from this instance.
      m_progressText.text = string.Empty + quest.progress + "/" + ActivePapaQuest.quest.amount;
      m_timerText.text = quest.TimeRemainingText();
      // Below five hours remaining, such as 4.5, the timer switches to the alert colour.
      if (quest.TimeRemaining().TotalHours < 5.0)
      {
        m_timerText.color = m_timerTextAlertColor;
      } else
      {
        m_timerText.color = m_timerTextColor;
      }
      if (m_timerText.text == string.Empty)
      {
        m_timerText.text = "EXPIRED";
      }
    }
    base.Update();
  }

  public override void ClearListeners()
  {
    if(m_winFill != null)
    {
      LogIt.Warn(this, "Listeners still exist on ClearListeners");
    }
    // The warning flags subscribers that never unsubscribed, and they are dropped anyway.
    m_winFill = null;
    base.ClearListeners();
  }

  public void Init()
  {
    // This sets the service reference that Reroll relies on, so Init must run before Reroll.
    m_papaQuestService = PapaQuestService.instance;
    quest = m_papaQuestService.GetCurrentQuestState();
    m_papaQuestService.DisplayCurrentState();

    m_progressMeter.SetInitialValue(m_papaQuestService.GetUserViewedProgress());

    if (!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
    {
      m_objectiveIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.questIcon);
    }
    if (!string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
    {
      m_rewardIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.rewardIcon);
    }
    if (m_buttonAmountText != null && quest != null)
    {
      m_buttonAmountText.text = string.Empty + Localization.ConvertInt(quest.PayToWinCost());
    }
  }
  
  [ContextMenu("Reroll Papa Quest")]
  public void Reroll()
  {
    m_papaQuestService.RerollQuest(null);
    Init();
  }
  
  /// <summary>
  /// With no subscriber, this logs an error and does nothing.
  /// </summary>
  protected virtual void OnPayToWinClicked()
  {
    if(m_winFill == null)
    {
      LogIt.Error(this, "Want to fill the win but no one noticed");
      return;
    }
    m_winFill();
  }
}
