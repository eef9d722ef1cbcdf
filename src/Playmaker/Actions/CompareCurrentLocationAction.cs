/*
 * Compares the player's saved current collection location with compareToLocation using an exact,
 * case-sensitive match and sends trueEvent or falseEvent; the action does not call Finish itself.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	[HutongGames.PlayMaker.ActionCategory("Collection")]
	public class CompareCurrentLocationAction : CollectionAction
	{
		public HutongGames.PlayMaker.FsmEvent trueEvent;
		public HutongGames.PlayMaker.FsmEvent falseEvent;
		public string compareToLocation = string.Empty;

		public CompareCurrentLocationAction() { }

		public override void OnEnter()
		{
			base.OnEnter();

			if (saveService.playerData.CurrentCollectionLocationId == compareToLocation) {
				Fsm.Event(trueEvent);
			} else {
				Fsm.Event(falseEvent);
			}
		}
	}
}
