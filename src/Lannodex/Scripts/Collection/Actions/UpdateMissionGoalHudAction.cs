// Shows the current mission's goal on the map HUD (CollectionHudManager.UpdateMissionGoalHud has no other caller:
// the collection FSM's graph called it after the mission steps).
namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class UpdateMissionGoalHudAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            hud.UpdateMissionGoalHud();

            Finish();
        }
    }
}
