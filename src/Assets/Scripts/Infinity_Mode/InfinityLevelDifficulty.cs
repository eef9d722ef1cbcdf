namespace QuameVio.Lannodex
{
    // The three playlists of the endless mode (folders EasyLevels, MediumLevels, HardLevels).
    public enum InfinityLevelDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
