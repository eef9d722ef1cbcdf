namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A neighbour of the landing cell, told about the landed bubble after that bubble activated.
    /// </summary>
    public interface IHandleBubbleTouchAfterActivation
    {
        void OnBubbleTouchAfterActivation(IBubble bubble);
    }
}
