/*
 * A popup type that adds nothing to BubbleShooter.ClosePopup and inherits all of its behaviour.
 */
namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventEndedPopup
        : BubbleShooter.ClosePopup
    {
    }
}
