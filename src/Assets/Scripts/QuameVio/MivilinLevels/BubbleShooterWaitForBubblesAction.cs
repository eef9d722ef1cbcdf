/*
 * Polls every frame and finishes in the first frame where no bubble is popping or dropping and
 * nothing is jiggling, so the next state sees a still board.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Waits until no bubble is popping, dropping or jiggling.")]
	public class BubbleShooterWaitForBubblesAction : BubbleShooterAction
	{
		public override void OnUpdate()
		{
			if (!bubbleShooter.BubblesArePopping && !bubbleShooter.BubblesAreDropping && !bubbleShooter.CurrentlyJiggling)
			{
				Finish();
			}
		}
	}
}
