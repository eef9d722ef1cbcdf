namespace QuameVio.Lannodex
{
    /// <summary>
    /// The "Color" integer of the duplicator bubble's animator.
    /// </summary>
    public enum ColorState
    {
        Stat_Etc = 0,
        Stat_Red = 1,
        Stat_Blue = 2,
        Stat_Yellow = 3,
        Stat_Violet = 4,
        Stat_Orange = 5,
        Stat_Green = 6
    }
}
