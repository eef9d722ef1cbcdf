using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ExampleProject {
    // Use the System.Serializable attribute so that all public and private fields are serialized
    [Serializable]
    public class PlayerData : IPlayerData, IHeart {
        // Always give a version to you save data
        // This will be helpful to upgrade player's save in the future
        private const string s_version = "0.1";

        /// <summary>
        /// -1 means no level has been completed yet, making index 0 the next level.
        /// </summary>
        public int highestLevelCompletedIndex;

        protected PlayerData() {
            this.highestLevelCompletedIndex = -1;

            hearts = 0;
            extraHearts = 0;
        }

        /// <summary>
        /// Virtual so a derived save type can report its own version.
        /// </summary>
        public virtual string version {
            get { return s_version; }
        }

        public int hearts { get; set; }

        public int extraHearts { get; set; }

        /// <summary>
        /// These times keep the default DateTimeOffset value until assigned.
        /// </summary>
        public DateTimeOffset heartReplenishStartTime { get; set; }

        public DateTimeOffset unlimitedHeartsBoosterEndTime { get; set; }

        public DateTimeOffset unlimitedHeartsEventEndTime { get; set; }
    }
}
