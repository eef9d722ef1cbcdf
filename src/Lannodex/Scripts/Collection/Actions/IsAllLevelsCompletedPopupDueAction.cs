// Tests the collection FSM's bool "ShowAllLevelsCompletedPopup" (set by CollectionController.InitializeChallengesMode)
// that guards OpenAllLevelsCompletedAction in the graph.
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class IsAllLevelsCompletedPopupDueAction : CollectionAction
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public override void OnEnter()
        {
            base.OnEnter();

            // The flag is looked up by name on each entry; if the FSM has no such bool, the action
            // sends noEvent.
            FsmBool showPopup = collectionController.CollectionFSM.FsmVariables.FindFsmBool("ShowAllLevelsCompletedPopup");
            if (showPopup != null && showPopup.Value)
            {
                // Cleared before yesEvent is sent, so one setting of the flag opens the popup at
                // most once.
                showPopup.Value = false;
                Fsm.Event(yesEvent);
            }
            else
            {
                Fsm.Event(noEvent);
            }
        }
    }
}
