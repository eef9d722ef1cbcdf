namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A layered grid of cells addressed by column and row (implemented by BaseGrid).
    /// </summary>
    public interface IGrid<T> where T : class, IGridCell
    {
        /// <summary>
        /// The class constraint on T lets an empty cell slot hold null.
        /// </summary>
        T[] cells { get; }
        int colCount { get; }
        int rowCount { get; }
    }
}
