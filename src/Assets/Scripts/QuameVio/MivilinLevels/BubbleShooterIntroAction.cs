/*
 * Calls the shooter's Intro and finishes in the same frame, so nothing here waits for the intro to
 * play out.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Plays the level intro of the bubble shooter.")]
	public class BubbleShooterIntroAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			bubbleShooter.Intro();
			Finish();
		}
	}
}
