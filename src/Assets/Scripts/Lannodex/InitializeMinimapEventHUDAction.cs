/*
 * Starts the minimap HUD's initialization and finishes only when its completion callback fires, so
 * the state machine waits for Init to report back.
 */
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitializeMinimapEventHUDAction : CollectionAction
	{
		public InitializeMinimapEventHUDAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();		
			
			hud.minimapHud.Init(HandleInitComplete);
		}
		
		private void HandleInitComplete()
		{
			Finish();
		}
	}
}
