/*
 * Initializes the quest HUD through its static Initialize and stays active until the completion
 * callback calls Finish.
 */
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class InitializePapaQuestHUDAction : CollectionAction
    {
        public InitializePapaQuestHUDAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            PapaQuestHUD.Initialize(HandleInitComplete);
        }

        private void HandleInitComplete()
        {
            Finish();
        }
    }
}
