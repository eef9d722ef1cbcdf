using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitializeHeftysChallengeModeAction : CollectionAction
	{
		public InitializeHeftysChallengeModeAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();	
			//Initialize the challengesManager
			collectionController.InitializeChallengesMode();
			Finish();
		}
	}
}
