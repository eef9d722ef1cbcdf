namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The layers of the board grid: bubbles, and the overlay above them (ghost, fog, mirror...).
    /// </summary>
    public enum BoardLayerType
    {
        BUBBLE = 0
    }
}
