namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Physics layer of bubbles in the launcher queue (also used by firework bubbles).
    /// </summary>
    public enum LayerMaskConfig
    {
        Bubble = 9
    }
}
