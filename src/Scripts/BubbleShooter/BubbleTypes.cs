namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Bubble type ids with a fixed meaning.
    /// </summary>
    public static class BubbleTypes
    {
        public const int RANDOM_BUBBLE = 0;
        public const int Regular = 1;
    }
}
