/*
 * Serializable record of one collectible NPC's static settings: identity and display names, unlock
 * rule, animation data, walking, unlock location, price, placement count limit and tile footprint.
 */
namespace QuameVio.Lannodex
{
    using System;

    [Serializable]
    public class MivilinData
    {
        public string mivilinId = string.Empty;
        public NpcType npcType;
        public NpcGender npcGender = NpcGender.OTHER;
        public string prettyName = string.Empty;
        public string bubbleIconName = string.Empty;
        public int requiredLevelNumberCompleted;
        public bool ignoreRequiredLevel;
        public UnlockType mivilinUnlockType;
        public bool npcAnimationDrawer;
        public CollectionNpcAnimationData npcAnimationData = new CollectionNpcAnimationData();
        public bool CanWalk;
        public string npcUnlockLocation = string.Empty;
        public int price;
        public bool drawer;
        /// <summary>
        /// Defaults to one allowed copy and a 2 by 2 tile footprint unless the serialized data
        /// overrides them.
        /// </summary>
        public int maxCount = 1;
        public int2 tileSize = new int2(2, 2);
    }
}
