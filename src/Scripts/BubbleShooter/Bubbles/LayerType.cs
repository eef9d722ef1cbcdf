namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Physics layers of bubble objects.
    /// </summary>
    public enum LayerType
    {
        DEFAULT = 0,
        CS_BOARD = 8
    }
}
