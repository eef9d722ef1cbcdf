namespace QuameVio.Lannodex
{
    /// <summary>
    /// Bubble type ids used by the FTUE data; None means no obstacle bubble.
    /// </summary>
    public static class BallType
    {
        /// <summary>
        /// A const, so its value is compiled into every reader.
        /// </summary>
        public const int None = 0;
    }
}
