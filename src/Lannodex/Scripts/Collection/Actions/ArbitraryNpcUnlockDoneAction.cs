// The end of the "Npc Unlock Dialogue FSM": tells the rewards sequence the character given by a reward box is placed
// (RewardsSequenceHud.HandleArbitraryNPCUnlockDone has no other caller: the graph called it).
namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class ArbitraryNpcUnlockDoneAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            hud.rewardSequenceHud.HandleArbitraryNPCUnlockDone();

            Finish();
        }
    }
}
