/*
 * Fires noEvent once the next level index reaches the maximum level number; otherwise it asks the
 * mission service. It never calls Finish.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class HasNextMissionAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;
		
		public HasNextMissionAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();
			// Example: with MaxLevelNumber 100, an index of 99 gives 100 and fires noEvent.
			if (saveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
			{
				Fsm.Event(noEvent);
				return;
			}
			
			if (missionService.HasMoreMissions())
			{
				Fsm.Event(yesEvent);
			}
			else
			{
				Fsm.Event(noEvent);
			}
		}
	}
}
