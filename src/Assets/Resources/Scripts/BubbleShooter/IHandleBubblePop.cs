namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A board bubble that reacts when another bubble pops, and when its pop animation ends.
    /// </summary>
    public interface IHandleBubblePop
    {
        void OnBubblePopped(IBubble bubble);
        void OnBubblePopEnded(IBubble bubble);
    }
}
