/*
 * Shows a failed quest's progress, objective and reward icons, and a button to extend its timer
 * for a cost. Init pulls the current quest from the quest service and fills the labels; Update
 * refreshes the progress text each frame and starts the intro or outro tween from isOn and the
 * base popup's transition flags. Clicking the button raises Extend, which expects one listener and
 * is cleared by ClearListeners. Until Init runs, the first OnEnable hides the popup.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PapaQuestFailedPopup : ClosePopup
{
    [SerializeField]
    private Button m_extendTimerButton;
    [SerializeField]
    private Text m_progressText;
    [SerializeField]
    private Image m_objectiveIcon;
    [SerializeField]
    private Image m_rewardIcon;
    [SerializeField]
    private Text m_buttonText;
    [SerializeField]
    private Text m_buttonAmountText;
    [SerializeField]
    private string m_buttonLocalization;
    [SerializeField]
    private ImageFillMeter m_progressMeter;

    public Transform movementTarget;

    /// <summary>
    /// A second listener only logs an error; it is still added, so both would run on a click.
    /// </summary>
    public event Action Extend
    {
        add
        {
            if (m_extend != null)
            {
                LogIt.Error(this, "Adding another listener to Extend");
            }
            m_extend += value;
        }
        remove { m_extend -= value; }
    }

    private event Action m_extend;

    private QuameVio.Lannodex.PapaQuestService m_papaQuestService;
    private QuameVio.Lannodex.ActivePapaQuest quest;
    // Holds the "active" state of this popup while it's animating.
    private bool isIn = false;

    /// <summary>
    /// Base tween time in seconds; scaling and the full drift take twice this, each hop half of
    /// that.
    /// </summary>
    private float popupSpeed = 0.2f;
    /// <summary>
    /// While true, the first OnEnable deactivates the object; Init clears it so showing the popup
    /// afterwards is not undone.
    /// </summary>
    private bool firstLoad = true;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Added on each enable and removed in OnDisable, so the handler does not stack across
        // showings.
        m_extendTimerButton.onClick.AddListener(OnExtendClicked);
        
        if(firstLoad)
        {
            // Deactivating here triggers OnDisable, which removes the listener just added.
            gameObject.SetActive(false);
            firstLoad = false;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unity's object check skips removal once the button has been destroyed, as can happen
        // during teardown.
        if (m_extendTimerButton)
        {
            m_extendTimerButton.onClick.RemoveListener(OnExtendClicked);
        }
    }

    protected override void Update()
    {
        // Needs both this player's quest and the shared definition; shows for example "3/10".
        if (quest != null && QuameVio.Lannodex.ActivePapaQuest.quest != null)
        {
            m_extendTimerButton.gameObject.SetActive(true);
            m_progressText.text = string.Empty + quest.progress + "/" + QuameVio.Lannodex.ActivePapaQuest.quest.amount;
        }

        // Start each animation only once.
        if (isOn && !isTransitioningIn && !isIn)
        {
            // isIn stays true after the intro, so each animation is started only once per showing.
            StartAnimationForPopup();
        }
        else if (!isOn && !isTransitioningOut && isIn)
        {
            TransitionOut();
        }
    }

    protected override void OnIntroEnd()
    {
        if (isTransitioningOut)
        {
            LogIt.Error(this, "Unexpected intro ending while outro is already running");
        }

        isTransitioningIn = false;
        isIn = true;

        // Enables interaction only once the intro has finished.
        if (canvasGroup && !interactable)
        {
            interactable = true;
            canvasGroup.interactable = true;
        }
    }

    public override void ClearListeners()
    {
        if (m_extend != null)
        {
            // Leftover listeners are only warned about before being dropped.
            LogIt.Warn(this, "Listeners still exist on ClearListeners");
        }
        m_extend = null;
        base.ClearListeners();
    }

    public void Init()
    {
        firstLoad = false;
        m_papaQuestService = QuameVio.Lannodex.PapaQuestService.instance;
        // The quest instance is fetched once here; Update reads it each frame afterwards.
        quest = m_papaQuestService.GetCurrentQuestState();

        m_papaQuestService.DisplayCurrentState();
        m_progressMeter.SetInitialValue(m_papaQuestService.GetUserViewedProgress());

        if (QuameVio.Lannodex.ActivePapaQuest.quest == null)
        {
            LogIt.Error(this, "null ActivePapaQuest.quest");
        }
        else
        {
            if (!string.IsNullOrEmpty(QuameVio.Lannodex.ActivePapaQuest.quest.questIcon))
            {
                m_objectiveIcon.sprite = m_papaQuestService.GetIcon(QuameVio.Lannodex.ActivePapaQuest.quest.questIcon);
            }

            if (!string.IsNullOrEmpty(QuameVio.Lannodex.ActivePapaQuest.quest.rewardIcon))
            {
                m_rewardIcon.sprite = m_papaQuestService.GetIcon(QuameVio.Lannodex.ActivePapaQuest.quest.rewardIcon);
            }

            // The localized text is a format string receiving the extension hours as its first
            // argument.
            m_buttonText.text = string.Format(m_buttonLocalization.GetText(), QuameVio.Lannodex.ActivePapaQuest.quest.extentionHours);
        }

        // Shows the next extension's price, which rises with extensions already bought.
        m_buttonAmountText.text = string.Empty + quest.ExtentionCost().ConvertInt();
    }

    public void StartAnimationForPopup()
    {
        DispatchIntroStartEvent();
        // The scale tween's completion ends the intro; the blendable moves add together, giving an
        // up-and-down hop of 3 units on top of the drift to the attach point.
        movementTarget.DOScale(Vector3.one, popupSpeed * 2f).SetAutoKill(true).OnComplete(OnTranstioningInComplete);
        movementTarget.DOBlendableMoveBy(Vector3.up*3f,popupSpeed).SetEase(Ease.OutCirc).SetAutoKill(true);
        movementTarget.DOBlendableMoveBy(-Vector3.up*3f,popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill(true);
        // The offset is computed once at start, so later movement of the attach point is not
        // followed.
        Vector3 destination = NewPopupService.Instance.attachPoint.position - movementTarget.position;
        movementTarget.DOBlendableMoveBy(destination, popupSpeed * 2f).SetAutoKill(true);
    }

    private void OnTranstioningInComplete()
    {
        isIn = true;
        isTransitioningIn = false;
        DispatchIntroEndEvent();
    }

    private void TransitionOut()
    {
        DispatchOutroStartEvent();
        // Mirrors the intro: shrinks to zero, hops down then up, and its completion ends the
        // outro.
        movementTarget.DOScale(Vector3.zero, popupSpeed * 2f).SetAutoKill(true).OnComplete(TransitionOutComplete);
        movementTarget.DOBlendableMoveBy(-Vector3.up*3f,popupSpeed).SetEase(Ease.OutCirc).SetAutoKill(true);
        movementTarget.DOBlendableMoveBy(Vector3.up*3f,popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed).SetAutoKill(true);
        // Moves back toward this popup's own position.
        movementTarget.DOBlendableMoveBy(transform.position - movementTarget.position, popupSpeed * 2f).SetAutoKill(true);
    }

    private void TransitionOutComplete()
    {
        isIn = false;
        isTransitioningOut = false;
        DispatchOutroEndEvent();
    }

    /// <summary>
    /// Raises Extend; with no listener it only logs, and nothing is extended here.
    /// </summary>
    protected virtual void OnExtendClicked()
    {
        if (m_extend == null)
        {
            LogIt.Error(this, "Want to extend but no one is listening");
        }
        else
        {
            m_extend();
        }
    }
}
