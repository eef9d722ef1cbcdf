// One booster entry of the BoosterDatabase: when it unlocks and its localized name and description.
namespace QuameVio.Lannodex
{
    using System;

    [Serializable]
    public class BoosterData
    {
        public BoosterType boosterType;
        public int levelNumberCompletedToUnlock;
        public string nameLocalizationId;
        public string descriptionLocalizationId;
    }
}
