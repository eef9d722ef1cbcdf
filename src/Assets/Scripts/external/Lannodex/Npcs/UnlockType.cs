// How an NPC becomes the player's (MivilinData.mivilinUnlockType). MISSION is the default.
namespace QuameVio.Lannodex
{
    public enum UnlockType
    {
        MISSION,
        PURCHASEONLY,
        ACHIEVEMENT,
        SEASONALEVENT
    }
}
