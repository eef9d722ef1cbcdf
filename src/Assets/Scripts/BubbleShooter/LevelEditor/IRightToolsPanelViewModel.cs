// What the level editor's right tools panel shows and the selection tools it drives.
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface IRightToolsPanelViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        bool SelectionToolActive { get; }
        bool PasteNegativeSpace { get; }

        void ToggleSelectionTool();
        void SetPasteNegativeSpace(bool shouldPasteNegativeSpace);
        void RotateSelectionClockwise();
        void RotateSelectionCounterClockwise();
        void FlipSelectionVertically();
        void FlipSelectionHorizontally();
    }
}
