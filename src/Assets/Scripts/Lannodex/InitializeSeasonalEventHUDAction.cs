/*
 * Initializes the seasonal event HUD and waits for its completion callback, which logs and then
 * finishes the action so the state machine can move on.
 */
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitializeSeasonalEventHUDAction : CollectionAction
	{
		public InitializeSeasonalEventHUDAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();		
			
			SeasonalEventHUD.Initialize(HandleInitComplete);
		}
		
		private void HandleInitComplete()
		{
            LogIt.Mukul("Init done");
			Finish();
		}
	}
}
