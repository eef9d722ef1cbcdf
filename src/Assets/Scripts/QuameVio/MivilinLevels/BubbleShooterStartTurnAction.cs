/*
 * Tops the launcher queue up, repositions it, starts the turn, turns input on and finishes.
 * Filling stops at the queue's size, at bubbleCount, or when no bubble can be generated.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Starts a turn: fills the queue up to its size, then lets the player aim and shoot.")]
	public class BubbleShooterStartTurnAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			BubbleQueue queue = bubbleShooter.BubbleQueue;
			// Example: with size 3, one bubble in the queue and bubbleCount 2, one bubble is
			// generated and the loop stops on bubbleCount.
			while (queue.bubbles.Length < queue.size && queue.bubbles.Length < queue.bubbleCount)
			{
				if (!queue.GenerateNextBubble())
				{
					break;
				}
			}
			queue.Reposition();
			bubbleShooter.StartTurn();
			bubbleShooter.InputEnabled = true;
			Finish();
		}
	}
}
