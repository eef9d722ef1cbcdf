namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble processor, ordered by priority.
    /// </summary>
    public interface IProcessor
    {
        float Priority { get; }
    }
}
