/*
 * PlayMaker action that plays a named clip on the Mivilin board's animation controller. When
 * loop-and-finish is set, or there is no controller, it starts a looping clip if it can and
 * finishes at once. Otherwise it plays the clip once and finishes through the completion callback.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class PlaySuperMivilinAnimAction : BubbleShooterAction 
	{
		public FsmString m_clipName;
		public FsmBool m_loopAndFinish;

		public override void OnEnter()
		{
			base.OnEnter();
			
			MivilinBoard tempBoard = (bubbleShooter.Board as MivilinBoard);
			if (tempBoard != null)
			{
				if (m_loopAndFinish.Value || tempBoard.mivilinAnim == null)
				{
					if (tempBoard.mivilinAnim != null)
					{
						tempBoard.mivilinAnim.LoopSuperMivilinAnim(m_clipName.Value);
					}
					Finish();
					return;
				}
			}
			
			if (tempBoard != null)
			{
				// Finish is passed as the completion callback, so the state waits for the clip to
				// end.
				tempBoard.mivilinAnim.PlaySuperMivilinAnim(m_clipName.Value, Finish);	
			}
		}
	}
}
