namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A neighbour of the landing cell, told about the landed bubble before that bubble activates.
    /// </summary>
    public interface IHandleBubbleTouchBeforeActivation
    {
        void OnBubbleTouchBeforeActivation(IBubble bubble);
    }
}
