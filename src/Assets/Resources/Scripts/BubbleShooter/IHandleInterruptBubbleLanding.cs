namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A board bubble that may stop the shot bubble from landing at the given cell: returning false pops the shot.
    /// </summary>
    public interface IHandleInterruptBubbleLanding
    {
        bool OnInterruptBubbleLanding(IBubble landingBubble, VectorHex position);
    }
}
