// What the locations pane shows (every location and its item) and the actions it passes on.
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    public interface ILocationsPaneViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        Dictionary<string, LocationItemView> LocationItemViews { get; }
        Dictionary<string, ILocationItemViewModel> LocationItemViewModels { get; }
        PlayMakerFSM CollectionFSM { get; }
        bool ShouldShowFTUELocation { get; }

        CollectionLocationData[] GetAllLocations();
        void HandleLocationClicked();
        void FtueButtonClicked();
        void SaveLocationSeen(string locationId);
    }
}
