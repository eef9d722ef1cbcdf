/*
 * Shows a booster's localized name, coin cost, description and icon, looked up from the two
 * databases, along with the player's coin total. DisplayBooster stores the inventory and fills
 * every field at once. Each intro and outro phase then rereads the coin count before the base
 * phase runs, so the total shown follows inventory changes while the popup is open. Until
 * DisplayBooster supplies a non-null inventory, these refreshes do nothing.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class BuyBoosterPopup : ConfirmCancelPopup
    {
        [SerializeField] private Text m_boosterNameText;
        [SerializeField] private Text m_boosterCoinCostText;
        [SerializeField] private Text m_boosterBlurbText;
        [SerializeField] private Text m_playerCoinCountText;
        [SerializeField] private Image m_boosterIconImage;

        [SerializeField] private IconDatabase      m_iconDatabase;
        [SerializeField] private BoosterDatabase   m_boosterDatabase;
        
        public Transform attachPoint;
        
        private MivilinInventory m_inventory;

        protected override void OnIntroStart()
        {
            UpdatePlayerCoinCount();
            base.OnIntroStart();
        }

        protected override void OnIntroEnd()
        {
            UpdatePlayerCoinCount();
            base.OnIntroEnd();
        }

        protected override void OnOutroStart()
        {
            UpdatePlayerCoinCount();
            base.OnOutroStart();
        }

        private void UpdatePlayerCoinCount()
        {
            // Skips the refresh before DisplayBooster has run, or when it was given a null
            // inventory.
            if (m_inventory != null && m_playerCoinCountText != null)
            {
                m_playerCoinCountText.text = Localization.ConvertInt(m_inventory.coinCount);
            }
        }

        protected override void OnOutroEnd()
        {
            UpdatePlayerCoinCount();
            base.OnOutroEnd();
        }

        public void DisplayBooster(BoosterType boost, MivilinInventory inventory)
        {
            // A null inventory is logged but not rejected: the booster fields are still filled,
            // and the coin count is left unchanged.
            if (inventory == null)
            {
                LogIt.Error(this, "null inventory");
            }

            m_inventory = inventory;

            m_boosterNameText.text = m_boosterDatabase.GetLocalizedName(boost);
            m_boosterCoinCostText.text = Localization.ConvertInt(m_boosterDatabase.GetCoinCost(boost));
            m_boosterBlurbText.text = m_boosterDatabase.GetLocalizedDescription(boost);
            // The icon key is the enum member's name string, not its numeric value.
            m_boosterIconImage.sprite = m_iconDatabase.GetIcon(boost.ToString());
            if (inventory != null)
            {
                m_playerCoinCountText.text = Localization.ConvertInt(inventory.coinCount);
            }
        }
    }
}
