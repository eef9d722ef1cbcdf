namespace QuameVio.Lannodex
{
    /// <summary>
    /// The super bubbles' fire modes. Each value is also the bubble type id of that super bubble.
    /// </summary>
    public enum FireMode
    {
        Bomb = 105,
        Bounce = 106,
        North = 107,
        VSplit = 108
    }
}
