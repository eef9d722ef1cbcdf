/*
 * Branches on whether the cinematic database has data for dialogueId: it sends yesEvent when the
 * lookup returns non-null and noEvent otherwise, without calling Finish.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class DoesDialogExistAction : CollectionAction
    {
        public HutongGames.PlayMaker.FsmEvent yesEvent;
        public HutongGames.PlayMaker.FsmEvent noEvent;

        public FsmString dialogueId = string.Empty;

        public DoesDialogExistAction() { }

        public override void OnEnter()
        {
            base.OnEnter();

            // The value is read on each entry, so a dialogueId bound to an FSM variable can change
            // the id from run to run.
            CinematicData data = cinematicDatabase.GetCinematicData( dialogueId.Value );
            if (data != null) {
                Fsm.Event(yesEvent);
            } else {
                Fsm.Event(noEvent);
            }
        }
    }
}
