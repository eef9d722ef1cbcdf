/*
 * Fires yesEvent when the challenge manager returns a current challenge state and noEvent when it
 * returns null; the action never calls Finish itself.
 */
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class IsThereAHeftysChallengeAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;
		public IsThereAHeftysChallengeAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();
			ActiveChallengeData activeChallenge = ChallengeManager.GetCurrentChallengeState();
			if(activeChallenge!=null)
				Fsm.Event(yesEvent);
			else
				Fsm.Event(noEvent);
		}
	}
}
