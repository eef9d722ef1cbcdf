/*
 * Shows the quest intro through the HUD's static PopQuestIntro and keeps the action running until
 * its callback fires, which finishes it.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopPapaQuestStarterAction : CollectionAction
    {
        public PopPapaQuestStarterAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            PapaQuestHUD.PopQuestIntro(HandleInitComplete);
        }

        private void HandleInitComplete()
        {
            Finish();
        }
    }
}
