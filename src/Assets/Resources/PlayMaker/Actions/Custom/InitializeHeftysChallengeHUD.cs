/*
 * Runs the challenge-mode HUD's InitHUD on entry and finishes at once, so the state machine
 * continues in the same frame.
 */
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitializeHeftysChallengeHUD : CollectionAction
	{
		public InitializeHeftysChallengeHUD()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();	
			hud.challengeModeHud.InitHUD(); 
			Finish();
		}
	}
}
