// A level editor that can take undo snapshots and step back and forth through them.
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface IUndo
	{
		void TakeSnapshot();

		void Undo();

		void Redo();
	}
}
