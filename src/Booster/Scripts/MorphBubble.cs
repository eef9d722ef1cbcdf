namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A coloured bubble of its own type; the colour-clear booster treats it as a coloured bubble.
    /// </summary>
    public class MorphBubble : ColoredBubbleBase
    {
    }
}
