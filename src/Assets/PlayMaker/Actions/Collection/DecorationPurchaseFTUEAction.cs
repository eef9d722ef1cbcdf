// Starts the decorations purchase FTUE the panes hold and nothing else starts: once level 10 is completed (the locked
// tab's tooltip) and playerData.shopFTUEPopupShown is not set, the FTUE purchase object's button opens the decorations
// pane (OverrideShopFtueBool passes the locked check), the fake pink house (SetupPurchaseFTUE1), then its free
// purchase (SetupPurchaseFTUE2, the pane's own buy action); the purchase sets the flag that unlocks the tab.
using System.Collections;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class DecorationPurchaseFTUEAction : CollectionAction
    {
        const int FTUE_LEVEL_NUMBER = 10;

        public DecorationPurchaseFTUEAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (saveService.playerData.shopFTUEPopupShown || saveService.playerData.highestLevelCompletedIndex + 1 < FTUE_LEVEL_NUMBER)
            {
                Finish();
                return;
            }

            PanesController.OverrideShopFtueBool = true;
            PanesController.DecorationsPaneLoadedEvent += HandleDecorationsPaneLoaded;
            PanesController.GetGameObjectOfFTUEPurchase_DecorationTab().SetActive(true);
        }

        public override void OnExit()
        {
            PanesController.DecorationsPaneLoadedEvent -= HandleDecorationsPaneLoaded;
            PanesController.OverrideShopFtueBool = false;
            PanesController.GetGameObjectOfFTUEPurchase_DecorationTab().SetActive(false);
        }

        private void HandleDecorationsPaneLoaded()
        {
            PanesController.GetGameObjectOfFTUEPurchase_DecorationTab().SetActive(false);
            PanesController.GetPaneOfFTUEPurchase_DecorationTab().SetupPurchaseFTUE1(HandleFakePinkHouseClick);
        }

        private void HandleFakePinkHouseClick()
        {
            PanesController.GetPaneOfFTUEPurchase_DecorationTab().SetupPurchaseFTUE2(HandleFreePurchaseClick);
        }

        private void HandleFreePurchaseClick()
        {
            // the pane's buy action (ClearPurchaseFTUE2) runs after this listener: save once the house is bought
            StartCoroutine(FinishAfterPurchase());
        }

        private IEnumerator FinishAfterPurchase()
        {
            yield return null;
            saveService.playerData.shopFTUEPopupShown = true;
            saveService.Save(false);
            PanesController.OverrideShopFtueBool = false;
            Finish();
        }
    }
}
