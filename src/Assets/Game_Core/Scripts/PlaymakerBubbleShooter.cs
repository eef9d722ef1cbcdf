namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble shooter whose turn loop (intro, turns, drops, win, lose) is run by the PlayMakerFSM on its
    /// GameObject. The FSM stays disabled until the game starts.
    /// </summary>
    public abstract class PlaymakerBubbleShooter : BubbleShooter
    {
        public override void StartGame()
        {
            var fsm = GetComponent<PlayMakerFSM>();
            if (fsm == null)
            {
                LogIt.Error(this, "PlaymakerBubbleShooter has no PlayMakerFSM to start.");
                return;
            }

            fsm.enabled = true;
        }
    }
}
