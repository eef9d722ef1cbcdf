/*
 * Confirm-and-cancel popup that adds nothing to its base class.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class ExitPopup : ConfirmCancelPopup
    {
    }
}
