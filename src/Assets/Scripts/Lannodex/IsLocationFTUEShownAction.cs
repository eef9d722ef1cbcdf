using HutongGames.PlayMaker;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class IsLocationFTUEShownAction : CollectionAction
    {
        public const string INITIAL_LOCATION_FTUE = "INITIAL_LOCATION_FTUE";
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public IsLocationFTUEShownAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();
			
			var isFtueShown =  saveService.playerData.completedFtues.Contains(INITIAL_LOCATION_FTUE);
			if (isFtueShown)
            {
                Fsm.Event(yesEvent);
                return;
            }

            if (saveService.playerData.highestLevelCompletedIndex >= 34)
            {
                //Since winter is a surprise update People liked, if someone doesn't have FTUE but has already unlocked the winter then we need to show FTUE for it.
                if (!saveService.playerData.UnlockedCollectionLocations.Contains("winterLocation"))
                {
                    saveService.playerData.UnlockedCollectionLocations.Add("winterLocation");
                    CollectionLocationHelper.StartLocationSaleIfNoneRunning("winterLocation",saveService);
                    saveService.Save(false);
                }
                Fsm.Event(noEvent);
            }
            else
            {
                Fsm.Event(yesEvent);
            }
        }
    }
}
