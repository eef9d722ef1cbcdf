/*
 * Declares OnTurnStart, the callback for an object that reacts when a turn starts.
 */
namespace QuameVio.BubbleShooter
{
    public interface IHandleTurnStart
    {
        void OnTurnStart();
    }
}
