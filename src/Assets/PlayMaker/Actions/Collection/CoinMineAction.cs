/*
 * PlayMaker action that asks the coin bag controller to spawn coin bags and then finishes
 * immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class CoinMineAction : CollectionAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			CoinBagController.SpawnCoinBags();
			Finish();
		}
	}
}
