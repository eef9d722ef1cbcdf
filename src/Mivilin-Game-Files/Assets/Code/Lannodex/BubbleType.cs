namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Bubble type ids: the basic coloured bubble and the editor's random bubble.
    /// </summary>
    public static class BubbleType
    {
        public const int Bubble = BubbleTypes.Regular;
        public const int Random = BubbleTypes.RANDOM_BUBBLE;
    }
}
