// What a reward sequence pays out for (RewardsSequenceHud, RewardsSequencePopup, RewardSystem).
namespace QuameVio.Lannodex
{
    public enum RewardSequenceType
    {
        OTHER,
        IAP,
        VIDEO_AD,
        MISSION,
        DAILYGIFT,
        MINIMAP,
        PAPAQUEST,
        SEASONAL,
        HEFTYSCHALLENGE
    }
}
