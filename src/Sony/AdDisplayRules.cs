namespace Sony
{
    // When rewarded videos may be shown (Swrve RAD_RULES_* resources, read by GameConstants).
    public struct AdDisplayRules
    {
        public bool allowIngameBooster;
        public bool allowOutOfHearts;
        public bool allowPrelevelBooster;
        public bool allowSecondChance;
        public bool allowCollectionCoins;
        public bool useInGameBanners;

        /// <summary>
        /// In hours, compared against the time since timeOfInstall.
        /// </summary>
        public int minHrsSinceInstallToView;
        /// <summary>
        /// One cap per calendar day, shared by every location except COLLECTIONCOINS.
        /// </summary>
        public int sharedViewsPerDay;
        /// <summary>
        /// In minutes, measured from the last shared view.
        /// </summary>
        public int sharedTimer;
        public int minimumLevel;
        /// <summary>
        /// In minutes, measured from the last collection-coins view.
        /// </summary>
        public int collectionTimer;
    }
}
