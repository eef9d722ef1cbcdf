/*
 * Runs the seasonal event manager's static Init and finishes right after it returns, with no wait
 * for any later callback.
 */
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitializeSeasonalEventsAction : CollectionAction
	{
		public InitializeSeasonalEventsAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();
            SeasonalEventManager.Init();		    
			Finish();			
		}
	}
}
