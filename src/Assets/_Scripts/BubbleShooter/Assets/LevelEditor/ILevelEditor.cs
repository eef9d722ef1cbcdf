// What the level editor offers to its view model and views: the board being edited and the bubble prefabs.
namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface ILevelEditor
    {
        IBoard board { get; }

        IBubbleDatabase bubbleDatabase { get; }
    }
}
