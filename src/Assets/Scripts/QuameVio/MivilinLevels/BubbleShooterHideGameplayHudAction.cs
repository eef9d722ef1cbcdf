/*
 * PlayMaker action that turns the gameplay HUD off by clearing its isOn flag. A missing HUD is
 * logged and the action still finishes, so the state moves on.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	[Tooltip("Hide Most of the GameplayHud stuff. Should happen during the win sequence.")]
	public class BubbleShooterHideGameplayHudAction : BubbleShooterAction 
	{
		public override void OnEnter()
		{
			base.OnEnter();
			
			if(gameplayHud == null)
			{
				LogIt.Error(this, "null gameplayHud");
				Finish();
				return;
			}
			
			gameplayHud.isOn = false;
			Finish();
		}
	}
}
