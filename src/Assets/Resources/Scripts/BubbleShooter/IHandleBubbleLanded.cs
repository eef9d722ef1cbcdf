namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A board bubble that reacts when the shot bubble lands on the board.
    /// </summary>
    public interface IHandleBubbleLanded
    {
        void OnBubbleLanded(IBubble bubble);
    }
}
