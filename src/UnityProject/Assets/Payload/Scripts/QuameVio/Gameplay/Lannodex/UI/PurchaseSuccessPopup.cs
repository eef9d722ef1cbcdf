/*
 * A purchase confirmation popup built on ClosePopup that shows the product sprite and a quantity
 * label, and plays a sound when its intro starts. The extra close button calls OnCloseClicked only
 * while the popup is enabled.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PurchaseSuccessPopup : ClosePopup
    {
        [SerializeField] private Button m_extraCloseButton;
        [SerializeField] private Text m_coinQuantityText;
        [SerializeField] private Image m_itemImage;
        [SerializeField] private AudioClip m_purchaseSFX;

        private int m_coinQuantity;

        public int quantity
        {
            get
            {
                return m_coinQuantity;
            }
            set
            {
                m_coinQuantity = value;
                // Each set rewrites the label. A quantity of 1 or less hides it, so 1 shows
                // nothing and 5 shows "x" followed by the localized 5.
                m_coinQuantityText.text = "x" + Localization.ConvertInt(m_coinQuantity);
                m_coinQuantityText.gameObject.SetActive(m_coinQuantity > 1);
            }
        }

        public Sprite productIcon
        {
            get { return m_itemImage.sprite; }
            set { m_itemImage.sprite = value; }
        }

        protected override void OnEnable()
        {
            // The listener is added before the base setup and removed after the base teardown, so
            // the button stays wired for the whole enabled span.
            m_extraCloseButton.onClick.AddListener(OnCloseClicked);

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            PlaySFX();
        }

        void PlaySFX()
        {
            // The sound clip is optional, and without one the intro plays silently.
            if (m_purchaseSFX != null)
            {
                AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
            }
        }
    }
}
