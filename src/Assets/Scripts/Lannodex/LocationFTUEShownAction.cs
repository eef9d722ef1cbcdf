/*
 * Adds the shared initial-location FTUE key to the saved FTUEs, saves at once and finishes, so
 * IsLocationFTUEShownAction then sees the key.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class LocationFTUEShownAction : CollectionAction
    {
        public LocationFTUEShownAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();

            saveService.playerData.completedFtues.Add(IsLocationFTUEShownAction.INITIAL_LOCATION_FTUE);
            saveService.Save(false);
            Finish();
        }
    }
}
