/*
 * Shows one collectible NPC entry of a collection list, bound to an INpcItemViewModel. Every
 * refresh runs SetDisplayRoutine, which picks the background, applies the locked or unlocked state
 * and the quantity. Update later loads the NPC graphic the first time the item's rect is visible
 * from the popup camera, then shows or hides that graphic as it enters or leaves view.
 * LoadedCallback applies the tint and the title once the graphic arrives, and a refresh replays
 * it. The flags m_shouldLoadNpc, m_isNpcLoaded and m_isLocked carry state between these steps, and
 * ViewModel.IsInitDone is cleared on refresh and set again once the item is off-screen or loaded.
 */
using QuameVio.Windowing;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace QuameVio.Lannodex
{
    public class NpcItemView : BaseView<INpcItemViewModel>
    {
        [SerializeField] private Color m_lockedColor;
        [SerializeField] private Color m_unlockedColor;

        [SerializeField] private Transform m_mivilinPlacement;

        [SerializeField] private Text m_itemTitleText;

        [SerializeField] private GameObject m_recentlyUnlockedBadge;

        [SerializeField] private Image m_blueBG;
        [SerializeField] private Image m_pinkBG;
        [SerializeField] private Animator m_itemAnimator;
        [SerializeField] private RectTransform m_rectTransform;
        [FormerlySerializedAs("m_placeButtonObject"), SerializeField] private Button m_placeButton;

        /// <summary>
        /// Tint for an unlocked graphic: the default color when the NPC is stored, the not-stored
        /// color otherwise.
        /// </summary>
        [SerializeField] private Color m_defaultColorForNPC;
        [SerializeField] private Color m_notStoredColorForNPC;

        [SerializeField] private Button m_buyButton;
        [SerializeField] private GameObject m_priceBGObject;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Text m_quantityText;

        /// <summary>
        /// Created when SetDisplayRoutine first runs and created again in Update for the load
        /// request.
        /// </summary>
        private CollectionNpcGraphicLoader m_loader;
        CollectNpcGraphicController m_npcGraphicController;
        /// <summary>
        /// Only ever set to true in this class, so Update requests the graphic at most once per
        /// view instance.
        /// </summary>
        private bool m_isNpcLoaded;
        /// <summary>
        /// Set by LockItem and UnlockItem, so Update loads nothing before the first refresh has
        /// run.
        /// </summary>
        private bool m_shouldLoadNpc;
        private bool m_isLocked;

        /// <summary>
        /// Localization keys for a locked item's title, one per unlock route; the title is picked
        /// in LoadedCallback.
        /// </summary>
        private const string papaquestUnlockKey = "PAPAQUEST_UNLOCK_1.8";
        private const string dailyGiftUnlockKey = "DAILYGIFT_UNLOCK_1.8";
        private const string seasonalEventUnlockKey = "SEASONALEVENT_UNLOCK_1.8";
        private const string missionsKey = "Mission";
        private const string animatorLockKey = "LockState";
        private const string animatorStoredKey = "Stored";

        /// <summary>
        /// Fetched from the popup service on first access and cached after that.
        /// </summary>
        private Camera m_popupCamera = null;
        private Camera popupCamera
        {
            get { return m_popupCamera ?? (m_popupCamera = NewPopupService.Instance.PopupupCamera); }
        }
        /// <summary>
        /// Adds a listener next to HandleBuyButtonClick, which OnEnable registers. To detach it,
        /// pass the same delegate instance to RemoveButtonEvent.
        /// </summary>
        public void AddButtonEvent(UnityAction onClick)
        {
            m_buyButton.onClick.AddListener(onClick);
        }

        public void RemoveButtonEvent(UnityAction onClick)
        {
            m_buyButton.onClick.RemoveListener(onClick);
        }

        /// <summary>
        /// The order matters. IsInitDone is cleared first and set back to true at once if the item
        /// is off-screen, since no load will happen then. The lock state is applied next. Last, an
        /// existing graphic is passed through LoadedCallback again so its tint and title match the
        /// new state.
        /// </summary>
        void SetDisplayRoutine()
        {
            UpdateQuantity();
            ViewModel.IsInitDone = false;
            if (m_loader == null)
                m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);

            // Non-decoration NPCs and decorations unlocked by achievement get the blue background;
            // every other decoration gets the pink one.
            if (ViewModel.NpcData.npcType != NpcType.DECORATION)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else
            {
                if (ViewModel.NpcData.mivilinUnlockType == UnlockType.ACHIEVEMENT)
                {
                    m_blueBG.gameObject.SetActive(true);
                    m_pinkBG.gameObject.SetActive(false);
                }
                else
                {
                    m_blueBG.gameObject.SetActive(false);
                    m_pinkBG.gameObject.SetActive(true);
                }
            }
            
            if (!m_rectTransform.IsVisibleFrom(popupCamera))
                ViewModel.IsInitDone = true;

            if (ViewModel.IsUnlocked)
            {
                UnlockItem();
            }
            else
            {
                LockItem();
            }

            // Only true after a load has finished. This re-applies color and title without loading
            // again.
            if (m_npcGraphicController != null)
                LoadedCallback(m_npcGraphicController);
        }

        void UpdateQuantity()
        {
            if (m_quantityText == null)
            {
                return;
            }
            // For example, a QuantityStored of 3 displays "x3".
            m_quantityText.text = "x" + ViewModel.QuantityStored;
        }
        /// <summary>
        /// Listeners are added here and removed in OnDisable, so repeated enable cycles do not
        /// stack duplicate handlers.
        /// </summary>
        void OnEnable()
        {
            if (m_placeButton)
            {
                m_placeButton.onClick.AddListener(HandlePlaceButtonClick);
            }

            if (m_buyButton)
            {
                m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            }
        }
        void OnDisable()
        {
            if (m_placeButton)
            {
                m_placeButton.onClick.RemoveListener(HandlePlaceButtonClick);
            }

            if (m_buyButton)
            {
                m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            }
        }

        private void Update()
        {
            // Starts the lazy load once a refresh has run and no load has begun. While the item
            // stays off-screen, each frame marks init as done instead, so nothing waits on an
            // unseen item.
            if (m_shouldLoadNpc && !m_isNpcLoaded)
            {
                if (m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    // Set before the asynchronous request, so later frames don't request it again
                    // while it is in flight.
                    m_isNpcLoaded = true;
                    m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
                    // LoadedCallback receives the controller, and m_mivilinPlacement is passed
                    // along as the placement transform.
                    m_loader.GetGraphicInstance(ViewModel.NpcData.mivilinId, ViewModel.NpcData.npcAnimationData, LoadedCallback, m_mivilinPlacement);
                    // Only an unlocked item's place button and Stored animator flag follow
                    // IsStored; a locked item always hides the place button.
                    if (!m_isLocked)
                    {
                        m_placeButton.gameObject.SetActive(ViewModel.IsStored);
                        m_itemAnimator.SetBool(animatorStoredKey, ViewModel.IsStored);
                    }
                    else
                    {
                        m_placeButton.gameObject.SetActive(false);
                    }                                            
                }
                else
                    ViewModel.IsInitDone = true;
            }

            // Once loading has started, the graphic's GameObject is switched on or off as the item
            // scrolls in and out of view. The activeSelf checks skip calls that would change
            // nothing.
            if (m_isNpcLoaded)
            {
                if (m_npcGraphicController)
                {
                    if (m_rectTransform.IsVisibleFrom(popupCamera))
                    {
                        if (!m_npcGraphicController.gameObject.activeSelf)
                            m_npcGraphicController.gameObject.SetActive(true);
                    }
                    else
                    {
                        if (m_npcGraphicController.gameObject.activeSelf)
                            m_npcGraphicController.gameObject.SetActive(false);
                    }
                }
            }
        }
        /// <summary>
        /// Called by the loader, and again by SetDisplayRoutine with the cached controller. The
        /// controller is null-checked before it is tinted.
        /// </summary>
        private void LoadedCallback(CollectNpcGraphicController collectNpcGraphicController)
        {
            ViewModel.IsInitDone = true;
            m_npcGraphicController = collectNpcGraphicController;
            if (m_isLocked)
            {
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_lockedColor);
                }
                if (m_itemTitleText)
                {
                    // Title for a locked item. Achievement unlocks use the mission key. The two
                    // listed ids use the daily-gift key, checked before the seasonal type.
                    // Seasonal-event unlocks use the seasonal key, and everything else uses the
                    // papaquest key.
                    if(ViewModel.NpcData.mivilinUnlockType == UnlockType.ACHIEVEMENT)
                    {
                        m_itemTitleText.text = Frameworks.Localization.Localization.GetText(missionsKey); ;
                    }
                    else
                    {
                        if (ViewModel.NpcData.mivilinId == "LilyMivilin" || ViewModel.NpcData.mivilinId == "ProjectorDecor")
                        {
                            m_itemTitleText.text = Frameworks.Localization.Localization.GetText(dailyGiftUnlockKey);
                        }
                        else if(ViewModel.NpcData.mivilinUnlockType == UnlockType.SEASONALEVENT)
                        {
                            m_itemTitleText.text = Frameworks.Localization.Localization.GetText(seasonalEventUnlockKey);
                        }
                        else
                        {
                            m_itemTitleText.text = Frameworks.Localization.Localization.GetText(papaquestUnlockKey);
                        };
                    }
                }
            }
            else
            {
                if (m_npcGraphicController != null)
                {
                    // The second SetColor runs right after, so the tint that remains is the stored
                    // or not-stored color.
                    m_npcGraphicController.SetColor(m_unlockedColor);
                    m_npcGraphicController.SetColor(ViewModel.IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
                }

                if (m_itemTitleText)
                {
                    // prettyName is used as a localization key, not as display text.
                    m_itemTitleText.text = Frameworks.Localization.Localization.GetText(ViewModel.NpcData.prettyName);
                }
            }
            m_isNpcLoaded = true;
        }

        void HandlePlaceButtonClick()
        {
            // Passes the item's world position and the NPC id to the view model.
            ViewModel.PlaceClicked(gameObject.transform.position, ViewModel.NpcData.mivilinId);
        }
        
        void HandleBuyButtonClick()
        {
            ViewModel.BuyClicked(m_buyButton.transform.position);
        }

        /// <summary>
        /// Hides the recently-unlocked badge and the buy button, then moves the animator into the
        /// LOCKED state. The Reset trigger makes the animator take up the new integer.
        /// </summary>
        private void LockItem()
        {
            m_shouldLoadNpc = true;
            m_isLocked = true;
            m_recentlyUnlockedBadge.SetActive(false);
            m_itemAnimator.SetInteger(animatorLockKey, (int)AnimationPlayState.LOCKED);
            m_itemAnimator.SetTrigger("Reset");
            if (m_buyButton)
                m_buyButton.gameObject.SetActive(false);
        }

        private void UnlockItem()
        {
            m_shouldLoadNpc = true;
            
            // A recently unlocked item stays in the LOCKED animator state; ShowUnlockSequence
            // later switches it to PLAYANIMATION.
            if (!ViewModel.IsRecentlyUnlocked)
            {
                m_itemAnimator.SetInteger(animatorLockKey, (int)AnimationPlayState.STORED);
                m_itemAnimator.SetTrigger("Reset");
            }
            else 
            {
                m_itemAnimator.SetInteger(animatorLockKey, (int)AnimationPlayState.LOCKED);
                m_itemAnimator.SetTrigger("Reset");
            }
            
            m_isLocked = false;
            // The badge stays visible until the view model reports that the player has seen the
            // item.
            m_recentlyUnlockedBadge.SetActive(!ViewModel.IsSeenByPlayer);
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor);
            }

            m_placeButton.gameObject.SetActive(ViewModel.IsStored);
            m_itemAnimator.SetBool(animatorStoredKey, ViewModel.IsStored);
            
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(!ViewModel.IsStored ? m_notStoredColorForNPC : m_defaultColorForNPC);
            }
            if (m_buyButton)
            {
                // Buy button and price show only for an unstored, buyable item, with the price
                // formatted by ConvertInt.
                if (!ViewModel.IsStored && ViewModel.isBuyable)
                {
                    m_buyButton.gameObject.SetActive(true);
                    if (m_priceBGObject != null) { m_priceBGObject.SetActive(true); }
                    m_priceText.text = Frameworks.Localization.Localization.ConvertInt(ViewModel.NpcPrice);
                }
                else
                {
                    m_buyButton.gameObject.SetActive(false);

                    if (m_priceBGObject != null) { m_priceBGObject.SetActive(false); }
                }
                
                // Any unstored decoration gets the buy button even when it is not buyable. For
                // example, with isBuyable false and a price of 0, the branch above hides the
                // button and price background. This block shows the button again and leaves the
                // background hidden.
                if (ViewModel.NpcData.npcType == NpcType.DECORATION && !ViewModel.IsStored)
                {
                    m_buyButton.gameObject.SetActive(true);
                    // This decoration is labelled "Free" until the save data records that the shop
                    // FTUE popup was shown.
                    if (ViewModel.NpcData.mivilinId == "MivilinHousePinkDecor" && !LannodexSaveService.Instance.playerData.shopFTUEPopupShown)
                    {
                        m_priceText.text = Frameworks.Localization.Localization.GetText("Free");
                    }
                    else if (ViewModel.NpcPrice <= 0 && m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Plays the unlock animation only while the item is on-screen. Off-screen, the animator
        /// keeps its current state.
        /// </summary>
        public void ShowUnlockSequence()
        {
            if (m_rectTransform.IsVisibleFrom(popupCamera)) 
            {
                m_itemAnimator.SetInteger(animatorLockKey, (int)AnimationPlayState.PLAYANIMATION);
                m_itemAnimator.SetTrigger("Reset");
            }
        }

        /// <summary>
        /// Swaps the buy button for the place button without touching the view model.
        /// </summary>
        public void ShowPlaceButton()
        {
            m_buyButton.gameObject.SetActive(false);
            m_placeButton.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Displays one more than the stored count without changing the view model. For example, a
        /// stored count of 2 shows "x3" until the next UpdateQuantity writes the view model's
        /// value.
        /// </summary>
        public void IncrementQuanity()
        {
            if (m_quantityText == null)
            {
                return;
            }
            m_quantityText.text = "x" + (ViewModel.QuantityStored + 1);
        }
		
        protected override void RefreshView()
        {
            SetDisplayRoutine();
        }

        /// <summary>
        /// Ignores the key: any property change triggers a full refresh.
        /// </summary>
        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }
    }
}
