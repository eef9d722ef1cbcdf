/*
 * Hooks the launcher's thrown and landed events on entry, unhooks them on exit, and polls each
 * frame in between. The thrown handler records the bubble and turns input off. The action finishes
 * once the landed event has fired. For a thrown bubble that implements IDontLandOnBoard, it also
 * finishes once that bubble is popped or reports done.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Waits for the player's shot: input is turned off when the bubble leaves the launcher, the action ends when it has landed (or, for a bubble that does not land, when it has popped).")]
	public class BubbleShooterWaitForShotAction : BubbleShooterAction
	{
		private BubbleShooter.BubbleShooter m_shooter;
		private IBubble m_thrownBubble;
		private bool m_landed;

		public override void OnEnter()
		{
			base.OnEnter();
			m_shooter = bubbleShooter;
			m_thrownBubble = null;
			m_landed = false;
			m_shooter.BubbleLauncher.BubbleThrownEvent += OnBubbleThrown;
			m_shooter.BubbleLauncher.BubbleLandedEvent += OnBubbleLanded;
		}

		public override void OnUpdate()
		{
			// m_thrownBubble stays null until a throw, so before then the type test fails and only
			// m_landed can end the action.
			if (m_landed || (m_thrownBubble is IDontLandOnBoard && (m_thrownBubble.isPopped || ((IDontLandOnBoard)m_thrownBubble).isDone)))
			{
				Finish();
			}
		}

		public override void OnExit()
		{
			m_shooter.BubbleLauncher.BubbleThrownEvent -= OnBubbleThrown;
			m_shooter.BubbleLauncher.BubbleLandedEvent -= OnBubbleLanded;
		}

		private void OnBubbleThrown(IBubble thrownBubble)
		{
			m_thrownBubble = thrownBubble;
			// Input goes off as soon as the bubble leaves, so no second shot can start while this
			// one is in flight.
			m_shooter.InputEnabled = false;
		}

		private void OnBubbleLanded(IBubble thrownBubble, IBubble hitBubble)
		{
			m_landed = true;
		}
	}
}
