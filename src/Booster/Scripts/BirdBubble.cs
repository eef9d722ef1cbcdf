using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A bird bubble: a colourless obstacle. The colour-clear booster pops the birds around a hit bird.
    /// </summary>
    public class BirdBubble : BaseBubble
    {
    }
}
