/*
 * Marks the mission service's current mission complete on entering the state, then finishes
 * immediately.
 */
namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class CompleteMissionAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            missionService.CompleteCurrentMission();

            Finish();
        }
    }
}
