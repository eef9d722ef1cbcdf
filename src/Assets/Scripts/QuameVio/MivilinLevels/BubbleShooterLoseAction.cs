/*
 * Calls Lose on the shooter and never finishes on its own. The state is left only through
 * secondChanceEvent, sent when the shooter raises SecondChanceEvent, or by a transition started
 * elsewhere. The handler is removed on exit.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Loses the level; sends secondChanceEvent when the player takes a second chance.")]
	public class BubbleShooterLoseAction : BubbleShooterAction
	{
		public FsmEvent secondChanceEvent;
		private BubbleShooter.BubbleShooter m_shooter;

		public override void OnEnter()
		{
			base.OnEnter();
			m_shooter = bubbleShooter;
			m_shooter.SecondChanceEvent += OnSecondChance;
			m_shooter.Lose();
		}

		public override void OnExit()
		{
			m_shooter.SecondChanceEvent -= OnSecondChance;
		}

		private void OnSecondChance()
		{
			Fsm.Event(secondChanceEvent);
		}
	}
}
