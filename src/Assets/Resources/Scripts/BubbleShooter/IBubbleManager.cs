/*
 * Declares a contract for reacting to board updates and bubble landings, and for removing managed
 * bubbles.
 */
namespace QuameVio.BubbleShooter
{
	public interface IBubbleManager
	{
		void OnUpdate(IBoard board);

		void OnBubbleLandedOnBoard(IBubble landedBubble, IBubble targetBubble, IBoard board);

		void RemoveManagedBubbles();
	}
}
