/*
 * A single parameterless callback, OnTurnEnd, that implementing types must provide.
 */
namespace QuameVio.BubbleShooter
{
    public interface IHandleTurnEnd
    {
        void OnTurnEnd();
    }
}
