/*
 * Fires yesEvent or noEvent from the mission service's in-progress flag; it never calls Finish,
 * leaving the transition to the fired event.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class IsMissionInProgressAction : CollectionAction
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public IsMissionInProgressAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (missionService.missionIsInProgress)
            {
                Fsm.Event(yesEvent);
            }
            else
            {
                Fsm.Event(noEvent);
            }
        }
    }
}
