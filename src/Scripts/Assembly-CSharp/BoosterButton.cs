/*
 * Drives a booster button in the UI: it shows locked or unlocked art, a quantity badge or a
 * buy-more plus, and an active highlight, and raises Clicked when a click is allowed. The click
 * listener is attached in OnEnable and removed in OnDisable. OnEnable also clears the
 * enforced-active flag and hides the highlight. Locked clicks open a tooltip that names the level
 * needed to unlock the booster.
 */
using System.Collections;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ToolTips;

public class BoosterButton : MonoBehaviour
{
    /// <summary>
    /// Raised only when the button is unlocked, BOOST input is not locked, and the booster is not
    /// held active by EnforceActive.
    /// </summary>
    public event Action Clicked;

    public int requiredLevelToBeatToUnlock { get; set; }

    [SerializeField]
    private Button m_button;

    [SerializeField]
    private Text m_quantityText;

    [SerializeField]
    private Image m_buyMorePlus;

    [SerializeField]
    private Image m_quantityBackground;

    [SerializeField]
    private Image m_boosterActiveHighlight;

    [SerializeField]
    private GameObject freeBanner;

    [SerializeField]
    private GameObject m_lockedArt;

    [SerializeField]
    private GameObject m_unlockedArt;

    /// <summary>
    /// m_enforcedActive is set by EnforceActive and cleared in OnEnable; while it is set and the
    /// highlight is on, clicks and attempts to change the highlight are ignored.
    /// </summary>
    private bool m_isLocked = false,
                 m_enforcedActive = false;

    private int m_quantity = 0;

    public bool isLocked
    {
        get
        {
            return m_isLocked;
        }
        set
        {
            m_isLocked = value;
            if (m_unlockedArt)
                m_unlockedArt.SetActive(!value);

            if (m_lockedArt)
                m_lockedArt.SetActive(value);

            // Locking hides the quantity badge and the plus, so the quantity display is refreshed
            // here.
            UpdateQuantityPlus();
        }
    }

    public bool isBoosterActive
    {
        get
        {
            // Reads the highlight's own active flag, not whether it is visible in the hierarchy.
            return m_boosterActiveHighlight.gameObject.activeSelf;
        }
        set
        {
            if (isBoosterActive && m_enforcedActive)
            {
                return;
            }

            GameObject go = m_boosterActiveHighlight.transform.parent.gameObject;

            // Turning the highlight on while its parent is inactive in the hierarchy is deferred
            // to a coroutine started on CoroutineRunner rather than on this component; turning it
            // off always applies immediately.
            if (!go.activeInHierarchy && value)
            {
                CoroutineRunner.Instance.StartCoroutine(ActivateHighlightWhenAvailable(go));
                return;
            }
            m_boosterActiveHighlight.gameObject.SetActive(value);
        }
    }

    private IEnumerator ActivateHighlightWhenAvailable(GameObject go)
    {
        // Polls once per frame until the parent becomes active.
        while (!go.activeInHierarchy)
        {
            yield return null;
        }
        m_boosterActiveHighlight.gameObject.SetActive(true);
    }

    public void EnforceActive()
    {
        m_enforcedActive = true;
    }

    public int quantity
    {
        get
        {
            return m_quantity;
        }
        set
        {
            m_quantity = value;
            UpdateQuantityPlus();
        }
    }
    
    private void UpdateQuantityPlus()
    {
        // A negative quantity is logged, but the display still updates and treats it like zero.
        if (m_quantity < 0)
        {
            LogIt.Error("BoosterButton", "m_quantity is " + m_quantity);
        }

        // For example, unlocked with quantity 0 shows only the plus, quantity 3 shows the badge
        // with "3", and locked hides all three.
        m_buyMorePlus.gameObject.SetActive(!isLocked && m_quantity <= 0);
        m_quantityBackground.gameObject.SetActive(!isLocked && m_quantity > 0);
        m_quantityText.text = m_quantity.ToString();
        m_quantityText.gameObject.SetActive(!isLocked && m_quantity > 0);
    }
    #region Mono

    private void OnEnable()
    {
        m_button.onClick.AddListener(HandleButtonClick);
        m_enforcedActive = false;
        // The flag must be cleared first, otherwise the setter could return early and leave an
        // enforced highlight showing.
        isBoosterActive = false;
        if (freeBanner != null)
        {
            freeBanner.SetActive(false);
        }
         
    }

    private void OnDisable()
    {
        m_button.onClick.RemoveListener(HandleButtonClick);
    }

    #endregion
    #region Event handling

    private void HandleButtonClick()
    {
        if (isLocked)
        {
            ShowLockedTooltip();
        }

        // A locked click shows the tooltip and still stops here.
        if (isLocked || InputLocker.IsLocked(InputLocker.Inputs.BOOST))
        {
            return;
        }
        
        if (isBoosterActive && m_enforcedActive)
        {
            return;
        }

        if (Clicked != null)
        {
            Clicked();
        }
    }
    public void ToggleFreeBanner(bool enabled)
    {
        if (freeBanner != null)
        {
            freeBanner.SetActive(enabled);
        }
    }

    #endregion
    private void ShowLockedTooltip()
    {
        ToolTipText toolTipService = ToolTipService.instance.GetToolTip<ToolTipText>("BoosterLockedToolTip");
        // The required level fills the tooltip's only format field.
        toolTipService.toolTipText.fields = new string[] { requiredLevelToBeatToUnlock.ToString() };
        toolTipService.toolTipText.id = "DecorationSubTabLocked_Text";
        // The tooltip opens half a unit above the button.
        ToolTipService.instance.OpenAt(toolTipService, transform.position + new Vector3(0, 0.5f, 0));
    }

}
