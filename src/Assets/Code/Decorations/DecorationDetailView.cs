/*
 * Displays a decoration NPC's name, price and graphic with buy and cancel buttons, driven by an
 * IDecorationDetailViewModel. The view starts hidden. RefreshView activates it and runs
 * SetDisplayRoutine, which fills in the texts and loads the graphic under m_npcPlacement. Buy
 * either completes the purchase and hides the view, or, when the player cannot afford it, opens
 * the coin shop and leaves the view open. Cancel and HideView destroy the loaded graphic and hide
 * the view.
 */
using System.Collections;
using UnityEngine;
using QuameVio.Windowing;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex {

    public class DecorationDetailView : BaseView<IDecorationDetailViewModel>
    {
        [SerializeField]
        private Transform m_npcPlacement;
        [SerializeField]
        private Text m_npcName;
        [SerializeField]
        private Text m_npcPrice;
        [SerializeField]
        private Button m_buyButton;
        [SerializeField]
        private Button m_cancelButton;

        private CollectionNpcGraphicLoader m_loader;
        private CollectNpcGraphicController m_npcGraphicController;

        private void Start()
        {
            // Hidden on first start until RefreshView shows it.
            gameObject.SetActive(false);
         } 

        private void OnEnable() 
        {
            // The null checks let either button be left unassigned.
            if(m_buyButton)
            {
                m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            }
            if(m_cancelButton)
            {
                m_cancelButton.onClick.AddListener(HandleCancelButtonClick);
            }
        }

        private void OnDisable()
        {
            if(m_buyButton)
            {
                m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            }
            if(m_cancelButton)
            {
                m_cancelButton.onClick.RemoveListener(HandleCancelButtonClick);
            }
        }

        private void HandleCancelButtonClick()
        {
            ViewModel.CancelButtonClick();
            HideView();
        }

        private void HandleBuyButtonClick()
        {
            // The balance is checked here because the view model's BuyButtonClick removes coins
            // without checking.
            if (ViewModel.CanUserPurchase())
            {
                ViewModel.BuyButtonClick();
                HideView();
            }
            else
            {
                ViewModel.OpenCoinShop();
            }
        }

        public void HideView()
        {
            DestroyExistingDecoration();
            gameObject.SetActive(false);
        }

        void DestroyExistingDecoration() {
            // Only the first child of the placement is destroyed, so one graphic at a time is
            // expected there.
            if(m_npcPlacement.childCount > 0) {
                Transform oldChild = m_npcPlacement.GetChild(0);
                if(oldChild != null) {                   
                    Destroy(oldChild.gameObject);
                }
            }
        }
        
        /// <summary>
        /// Changes only the displayed price text. The view model's price used for the purchase is
        /// unchanged, and the next refresh writes that price back.
        /// </summary>
        public void ForcePriceForFTUE(string forcedValue) {
            m_npcPrice.text = forcedValue;
        }

        IEnumerator SetDisplayRoutine()
        {
            if(m_npcName)
            {
                m_npcName.text = Localization.GetText(ViewModel.NpcData.prettyName);
            }
            if(m_npcPrice)
            {
                m_npcPrice.text = Localization.ConvertInt(ViewModel.NpcPrice);
            }

            DestroyExistingDecoration();

            // A new loader is created on each refresh. It runs on the shared CoroutineRunner
            // rather than on this view.
            m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
            m_loader.GetGraphicInstance(ViewModel.NpcData.mivilinId, ViewModel.NpcData.npcAnimationData, HandleNpcLoadedCallback, m_npcPlacement);

            yield return null;
        }

        void HandleNpcLoadedCallback(CollectNpcGraphicController obj) {
        }

        protected override void RefreshView()
        {
            // Activated first because Unity cannot start a coroutine on an inactive GameObject.
            gameObject.SetActive(true);
            StartCoroutine(SetDisplayRoutine());
        }

        /// <summary>
        /// Any property change redraws the whole view, which also reloads the graphic.
        /// </summary>
        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }
    }
}
