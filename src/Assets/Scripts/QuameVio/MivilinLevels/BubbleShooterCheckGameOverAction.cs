/*
 * Checks the shooter's won state before its lost state, so a board that counts as both sends
 * winEvent. With neither, the action finishes without sending any event.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Sends winEvent when the level is won, loseEvent when it is lost, else finishes.")]
	public class BubbleShooterCheckGameOverAction : BubbleShooterAction
	{
		public FsmEvent winEvent;
		public FsmEvent loseEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			if (bubbleShooter.IsGameWon())
			{
				Fsm.Event(winEvent);
			}
			else if (bubbleShooter.IsGameLost())
			{
				Fsm.Event(loseEvent);
			}
			else
			{
				Finish();
			}
		}
	}
}
