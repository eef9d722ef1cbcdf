/*
 * Asks the shooter to end the turn and stays in the state until TurnEndEvent fires. The handler is
 * added before EndTurn, so an event raised inside that call still finishes the action; it is
 * removed on exit.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Ends the turn and waits for the bubbles' end-of-turn handling.")]
	public class BubbleShooterEndTurnAction : BubbleShooterAction
	{
		private BubbleShooter.BubbleShooter m_shooter;

		public override void OnEnter()
		{
			base.OnEnter();
			m_shooter = bubbleShooter;
			m_shooter.TurnEndEvent += OnTurnEnded;
			m_shooter.EndTurn();
		}

		public override void OnExit()
		{
			m_shooter.TurnEndEvent -= OnTurnEnded;
		}

		private void OnTurnEnded()
		{
			Finish();
		}
	}
}
