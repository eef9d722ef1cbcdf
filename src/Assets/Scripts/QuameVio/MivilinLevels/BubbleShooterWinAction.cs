/*
 * Calls Win on the shooter and finishes in the same frame, without waiting for anything Win
 * starts.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Wins the level: the win sequence, then the game over.")]
	public class BubbleShooterWinAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			bubbleShooter.Win();
			Finish();
		}
	}
}
