using System;

namespace QuameVio.BubbleShooter
{
    // The Mivilin part of a level (ILevelData.LannodexData): its super, its location and its boss counter attacks.
    [Serializable]
    public class LannodexLevelData
    {
        public string SuperType { get; set; }

        public string SuperColor { get; set; }

        public short SuperBubblesRequired { get; set; }

        public short FreezeBallsRequired { get; set; }

        public string Location { get; set; }

        public CounterAttackSetting[] BossCounterAttacks { get; set; }
    }
}
