/*
 * PlayMaker action that runs only the base entry behaviour and then finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AnnounceStateNameAction : CollectionAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			Finish();
		}
	}
}
