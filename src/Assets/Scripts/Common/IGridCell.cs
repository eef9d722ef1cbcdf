namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Something that sits in a cell of a BaseGrid.
    /// </summary>
    public interface IGridCell
    {
        /// <summary>
        /// Col and row are settable so a cell can be re-addressed; Position is read-only.
        /// </summary>
        int col { get; set; }
        int row { get; set; }
        VectorHex Position { get; }
    }
}
