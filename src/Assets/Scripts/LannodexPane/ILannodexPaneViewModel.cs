// What the Lannodex (collected characters) pane shows and the actions it passes on.
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface ILannodexPaneViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        List<LannodexPaneViewModel.LannodexItemData> LannodexList { get; }
        string RecentlyUnlockedMivilinId { get; }
        bool ShouldBadge { get; }

        void PlaceMivilin(Vector3 position, string npcId);
        void InfoButtonClicked();
    }
}
