// The saved placemat: every NPC the player owns with its location and tile position.
using System;

namespace QuameVio.Lannodex
{
    [Serializable]
    public class PlacematPlayerData
    {
        /// <summary>
        /// One entry per owned copy, so one NPC id can appear several times.
        /// </summary>
        public NpcPlacematData[] npcs;

        // False for saves made before NPCs were placed on tiles; PlacematViewModel then converts their mat positions once.
        public bool TileSpacesHaveBeenAssigned;
    }
}
