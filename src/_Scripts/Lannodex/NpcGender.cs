// Picks the default male or female Spine skeleton and animator for a character (MivilinData.npcGender).
namespace QuameVio.Lannodex
{
    public enum NpcGender
    {
        MALE,
        FEMALE,
        OTHER
    }
}
