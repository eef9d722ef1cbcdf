// The goal of a Papa quest, a seasonal event or a Hefty's challenge. Values are stored as numbers in their CDN JSON.
namespace QuameVio.Lannodex
{
    public enum PapaMissionType
    {
        // Pop bubbles of the listed colors (any color when the list is empty).
        PopBubbles,
        /// <summary>
        /// Each member's position sets its stored number, so inserting a member earlier changes
        /// what existing JSON decodes to.
        /// </summary>
        UseSuper,
        WinLevels,

        // The same goal under the names ChallengeManager and ActiveSeasonalEvent use.
        PopColoredBubbles = PopBubbles,
        PopColor = PopBubbles
    }
}
