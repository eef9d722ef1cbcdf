using System;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The colours of a bubble, one bit per colour. A bubble with several bits set matches any of them.
    /// </summary>
    [Flags]
    public enum BubbleColorMask
    {
        None = 0,
        Red = 1 << 0,
        Blue = 1 << 1,
        Yellow = 1 << 2,
        Green = 1 << 3,
        Teal = 1 << 4,
        Purple = 1 << 5
    }
}
