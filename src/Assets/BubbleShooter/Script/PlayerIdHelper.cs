// The id a player's cloud record is kept under: the Facebook id once the player has one, else the device's id.
using UnityEngine;

namespace QuameVio.Lannodex
{
    public static class PlayerIdHelper
    {
        public static string GetPlayerId()
        {
            LannodexSaveService saveService = LannodexSaveService.Instance;
            if (saveService != null && saveService.playerData != null && !string.IsNullOrEmpty(saveService.playerData.facebookId))
            {
                return saveService.playerData.facebookId;
            }
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
