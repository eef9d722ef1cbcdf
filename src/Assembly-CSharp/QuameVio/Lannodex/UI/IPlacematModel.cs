// Where a placemat reads and writes its NPCs: the local player's save (LocalPlayerPlacematModel) or a friend's data (CachedPlacematModel).
namespace QuameVio.Lannodex
{
    public interface IPlacematModel
    {
        NpcPlacematData[] Npcs { get; set; }

        string LocationId { get; set; }

        bool PickUpAndStorageAllowed { get; }

        LannodexPlayerData PlayerData { get; }

        string DumpDebugString();
    }
}
