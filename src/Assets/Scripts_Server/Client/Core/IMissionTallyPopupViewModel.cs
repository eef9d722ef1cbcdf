// What the level-end mission tally popup shows and the clicks it passes on.
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    public interface IMissionTallyPopupViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        bool IsMivilinUnlocked { get; }
        int LevelNumberCompleted { get; }
        int? DailyGiveActive { get; set; }

        void GotoCollection();
        void GotoNextLevel();
        void HandleShareButtonClick();
    }
}
