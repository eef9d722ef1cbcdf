/*
 * PlayMaker action that tells the bubble shooter to drop its unanchored bubbles, then finishes in
 * the same frame.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterDropUnanchoredBubblesAction : BubbleShooterAction 
	{
		public FsmEvent finishEvent;
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			bubbleShooter.DropUnanchoredBubbles();
			Finish();
		}
	}
}
