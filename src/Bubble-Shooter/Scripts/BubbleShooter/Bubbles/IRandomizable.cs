namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble whose colour is drawn from a ColorRandomizer.
    /// </summary>
    public interface IRandomizable
    {
        /// <summary>
        /// Both act on the bubble's colour through its ColorRandomizer.
        /// </summary>
        void Randomize();
        void Normalize();
    }
}
