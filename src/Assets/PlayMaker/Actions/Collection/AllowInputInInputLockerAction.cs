/*
 * PlayMaker action that sets InputLocker's allowed inputs to the inspector-chosen value and
 * finishes at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AllowInputInInputLockerAction : CollectionAction
	{
		public InputLocker.Inputs inputToAllow;

		public override void OnEnter()
		{
			base.OnEnter();
			InputLocker.allowedInputs = inputToAllow;
			Finish();
		}
	}
}
