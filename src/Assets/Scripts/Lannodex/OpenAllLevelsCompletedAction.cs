/*
 * Opens the all-levels-completed popup, closing any others, and stays active until the popup
 * raises its close event; that handler unsubscribes, closes the popup and finishes.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class OpenAllLevelsCompletedAction : CollectionAction
    {
        AllLevelsCompletedPopup m_allLevelsCompletedPopup;
        public OpenAllLevelsCompletedAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_allLevelsCompletedPopup = popupService.GetPopup<AllLevelsCompletedPopup>("AllLevelsCompletedPopup");
            // Removing first keeps a single subscription when the action re-enters with the same
            // popup instance.
            m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;
            m_allLevelsCompletedPopup.CloseEvent += HandleCloseEvent;
            popupService.OpenAndCloseOthers(m_allLevelsCompletedPopup);
        }

        private void HandleCloseEvent()
        {
            m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;
            popupService.ClosePopup(m_allLevelsCompletedPopup);
            Finish();
        }
    }
}
