namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A shot bubble that does not land on the board; the launcher flies it until isDone.
    /// </summary>
    public interface IDontLandOnBoard
    {
        bool isDone { get; }
        void FinishedTrajectory();
    }
}
