/*
 * Drives a store button for one product sku. UpdateDisplay fills in the coin amount, discount,
 * sale badge and store price from GameConstants and PurchaseService. A click checks the shown
 * price again and raises Clicked with the sku. Awake caches the Button and shows loading text,
 * OnEnable attaches the click handler, and OnDisable detaches it along with any pending
 * ConstantsLoadedEvent subscription. If the constants aren't loaded yet, UpdateDisplay subscribes
 * itself to run again once they are, but still carries on. Exceptions in UpdateDisplay and in the
 * click handler are caught and logged.
 */
using System;
using QuameVio.Purchasing;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MivilinPurchasingButton : MonoBehaviour
{
    [SerializeField]
    private bool m_isHeroImage;
    [SerializeField]
    private Text m_coinQuantityText;
    [SerializeField]
    private Text m_localizedPriceText;
    [SerializeField]
    private RawImage m_saleBanner;
    [SerializeField]
    private Transform m_rewardIcon;
    [SerializeField]
    private Text m_localizedDiscountText;
    /// <summary>
    /// This is the serialized default, which the Sku setter overwrites. An empty value is still
    /// stored, and the setter only logs it.
    /// </summary>
    [SerializeField]
    private string m_defaultSku;

    public event Action<string> Clicked;

    public string Sku
    {
        get { return m_defaultSku; }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                LogIt.Error(this, "Setting Sku to a null or empty value");
            }
            m_defaultSku = value;
        }
    }

    /// <summary>
    /// This flag is per button, so each button logs a missing price once. The static flag below is
    /// shared, so a disabled purchase service is logged once across all buttons.
    /// </summary>
    private bool reportedNoPrice;
    private static bool reportedPurchaseServiceDisabled;

    private Button m_button;

    private void Start()
    {
    }

    public void UpdateDisplay()
    {
        // Normally this should be called after GameConstants is created, but just to be safe let's also handle the event
        try
        {
            // Unsubscribing first keeps repeated calls from stacking handlers. It also drops the
            // subscription when this call came from the event itself.
            GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
            if (!GameConstants.ConstantsLoaded)
            {
                LogIt.Error(this, "Loading coin counts before GameConstants is loaded.");
                // Execution carries on below even though the constants aren't loaded; any
                // exception that results is caught at the end.
                GameConstants.ConstantsLoadedEvent += UpdateDisplay;
            }

            if (string.IsNullOrEmpty(Sku))
            {
                LogIt.Error(this, "missing Sku");
                m_coinQuantityText.text = string.Empty;
                m_localizedPriceText.text = string.Empty;
            }
            else
            {
                string marketing_cohort = GameConstants.GetString("COINSTORE_LAYOUT_COHORT");

                IapResource iap_res = GameConstants.GetInfoForIap(Sku, false);
                int coinsQuantity = iap_res.coinAmount;
                if (coinsQuantity <= 0)
                {
                    LogIt.Error(this, "Got coinsQuantity " + coinsQuantity + " for Sku " + Sku);
                }
                // The "{0:n0}" format adds group separators and no decimals in the current
                // culture: for example, 12500 becomes "12,500" with comma grouping.
                m_coinQuantityText.text = GetFormattedCoinQuantity(coinsQuantity);

                if (m_isHeroImage)
                {
                    // The hero variant adds a second line made of the localized "Coins" text
                    // followed by "!".
                    m_coinQuantityText.text += "\n" + Localization.GetText("Coins") + "!";  
                }
                
                if (iap_res.discount > 0)
                {
                    m_localizedDiscountText.text = iap_res.discount + "% " + Localization.GetText("Discount");
                    m_localizedDiscountText.gameObject.SetActive(true);
                    // The cohort layout tweaks apply only when there is a discount. "CONTROL"
                    // moves the coin text, "B" moves the reward icon to its local origin, and any
                    // other cohort leaves the layout as it is.
                    if (marketing_cohort == "CONTROL")
                    {
                        m_coinQuantityText.transform.localPosition = new Vector2(-178, 7);
                    }
                    if (marketing_cohort == "B")
                    {
                        m_rewardIcon.localPosition = new Vector2(0, 0);
                    }
                }

                string saleBanner = iap_res.saleBanner;
                if (saleBanner != "NONE")
                {
                    Texture saleBannerTexture = null;
                    // Maps each known banner code to a texture under Resources/SaleBadges. An
                    // unknown code leaves the texture null, which is logged below and shows no
                    // banner.
                    switch (saleBanner)
                    {
                        case "BESTDEAL":
                            saleBannerTexture = Resources.Load<Texture>("SaleBadges/red");
                            break;
                        case "SPECIALOFFER":
                            saleBannerTexture = Resources.Load<Texture>("SaleBadges/blue");
                            break;
                        case "MOSTPOPULAR":
                            saleBannerTexture = Resources.Load<Texture>("SaleBadges/purple");
                            break;
                        case "SALE":
                            saleBannerTexture = Resources.Load<Texture>("SaleBadges/green");
                            break;
                    }

                    if (saleBannerTexture == null)
                    {
                        LogIt.Error(this, "null saleBannerTexture: " + saleBanner);
                    }
                    else
                    {
                        m_saleBanner.gameObject.SetActive(true);
                        m_saleBanner.texture = saleBannerTexture;
                        // The label's localization key is the prefix plus the code, for example
                        // "storeBanner_SALE".
                        m_saleBanner.GetComponentInChildren<Text>().text = Localization.GetText("storeBanner_" + saleBanner);
                    }
                }

                if (!PurchaseService.Instance.PurchaseEnabled())
                {
                    // While the service is disabled the price text is left unchanged, for example
                    // still showing the loading text set in Awake.
                    if (!reportedPurchaseServiceDisabled)
                    {
                        LogIt.Error(this, "Purchase Service is not enabled.");
                        reportedPurchaseServiceDisabled = true;
                    }
                }
                else
                {
                    string productPrice = PurchaseService.Instance.GetProductPrice(Sku);
                    if (string.IsNullOrEmpty(productPrice))
                    {
                        // A missing price also leaves the earlier text in place.
                        if (!reportedNoPrice)
                        {
                            LogIt.Error(this, "Received null or empty productPrice for " + Sku);
                            reportedNoPrice = true;
                        }
                    }
                    else
                    {
                        m_localizedPriceText.text = productPrice;
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogIt.Error(this, "UpdateDisplay received " + e + ": " + e.Message);
        }
    }
    private string GetFormattedCoinQuantity(int coinQuantity)
    {
        return string.Format("{0:n0}", coinQuantity);
    }

    private void OnDestroy()
    {
        GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
    }

    public bool Interactable
    {
        get
        {
            // Reads as false when Awake found no Button.
            return m_button != null && m_button.interactable;
        }
        set
        {
            if (m_button == null)
            {
                LogIt.Error(this, "Cannot set null m_button.interactable.");
                return;
            }
            m_button.interactable = value;
        }
    }

    private void Awake()
    {
        m_button = GetComponent<Button>();
        if (m_button == null)
        {
            LogIt.Error(this, "null m_button");
        }
        // Placeholder shown until UpdateDisplay writes the real store price.
        m_localizedPriceText.text = Localization.GetText("Loading_text");
    }

    private void OnEnable()
    {
        // Get this from a script rather than hooking it up in the editor,
        //  as the Facebook Edit screen clears the whole list of action
        //  bindings after a scene update; they would have to be reset -
        //  at which point, it's nice to have any button-related code in
        //  one base file.
        if (m_button == null)
        {
            LogIt.Error(this, "Cannot bind to null m_button");
            return;
        }
        m_button.onClick.AddListener(HandleButtonClick);
    }
    void HandleButtonClick()
    {
        try
        {
            // The coin quantity here serves only as a sanity check that is logged; it plays no
            // part in the purchase.
            int coinsQuantity = GameConstants.GetCoinQuantityForIap(Sku, false);
            if (coinsQuantity <= 0)
            {
                LogIt.Error(this, "HandleButtonClick got " + coinsQuantity + " for " + Sku);
            }

            string productPrice = PurchaseService.Instance.GetProductPrice(Sku);
            if (string.IsNullOrEmpty(productPrice))
            {
                LogIt.Error(this, "HandleButtonClick received a null or empty productPrice");
            }
            else if (m_localizedPriceText.text != productPrice)
            {
                LogIt.Error(this, "Showing wrong price on iap click. Showing: " + m_localizedPriceText.text + ". Actual: " + productPrice);
                m_localizedPriceText.text = productPrice;
            }

            // With no listeners the method returns before the Sku check. With listeners, Clicked
            // is raised even for an empty sku, which is only logged.
            if (Clicked == null)
            {
                LogIt.Error(this, "Click has no listeners.");
                return;
            }

            if (string.IsNullOrEmpty(Sku))
            {
                LogIt.Error(this, "Cannot purchase a null or empty m_iapSku");
            }
            Clicked(Sku);
        }
        catch (Exception e)
        {
            LogIt.Error(this, "HandleButtonClick got " + e + ": " + e.Message);
        }
    }
    private void OnDisable()
    {
        GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
        if (m_button != null)
        {
            // Removing the listener keeps a later OnEnable from adding a second one.
            m_button.onClick.RemoveListener(HandleButtonClick);
        }
    }
}
