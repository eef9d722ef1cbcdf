namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A board bubble that reacts when the player shoots a bubble.
    /// </summary>
    public interface IHandleBubbleThrown
    {
        void OnBubbleThrown(IBubble bubble);
    }
}
