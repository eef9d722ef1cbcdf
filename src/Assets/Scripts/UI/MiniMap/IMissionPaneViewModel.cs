// What the mission pane shows (the current mission, Hefty's challenge) and the play clicks it passes on.
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface IMissionPaneViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        Sprite ObjectiveImage { get; }
        bool MissionExists { get; }
        bool ChallengeExists { get; }
        string TimeRemainingTextForHeftys { get; }
        int LevelToBePlayed { get; }

        void HandleMissionPlayButtonClick();
        void HandleHeftysPlayButtonClick();
    }
}
