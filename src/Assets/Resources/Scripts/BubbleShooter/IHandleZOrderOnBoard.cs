namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble that sets its own sorting order when it is added to the board.
    /// </summary>
    public interface IHandleZOrderOnBoard
    {
        void HandleZOrderingOnBoard();
    }
}
