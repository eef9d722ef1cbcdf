// The kind of a MivilinData entry (MivilinDatabase). Values are stored as numbers in the database data.
namespace QuameVio.Lannodex
{
    public enum NpcType
    {
        // A character: collected by popping its bubble, shown animated, listed in the Lannodex pane.
        MIVILIN,
        DECORATION,
        GOLDENGIFTBOX,
        OTHER,

        // Older names for MIVILIN still used by some callers (LannodexPaneViewModel, MivilinUnlockPopup,
        // MivilinLevelInfoPopup, MivilinDatabase.GetBubbleIconName).
        Mivilin = MIVILIN,
        Animated = MIVILIN,
        Bubble = MIVILIN,
        DEFAULT = MIVILIN
    }
}
