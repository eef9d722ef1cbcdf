/*
 * Holds three serializable counts: easy, medium and hard levels.
 */
namespace QuameVio.Lannodex
{
    using System;

    [Serializable]
    public class InfinityLevelsJsonInfo
    {
        public int easyLevelsCount;
        public int mediumLevelsCount;
        public int hardLevelsCount;
    }
}
