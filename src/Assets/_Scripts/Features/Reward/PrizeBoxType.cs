// The daily gift box tiers (RewardSystem.GetBoxTypeForDay) and Lily's special box.
namespace QuameVio.Lannodex
{
    public enum PrizeBoxType
    {
        None,
        Bronze,
        Silver,
        Gold,
        MivilinLily
    }
}
