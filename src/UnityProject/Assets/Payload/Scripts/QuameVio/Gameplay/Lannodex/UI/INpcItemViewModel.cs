// What one character or decoration item of a pane shows and the clicks it passes on.
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface INpcItemViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        MivilinData NpcData { get; }
        int NpcPrice { get; }
        bool IsStored { get; }
        int QuantityStored { get; }
        bool IsInitDone { get; set; }
        bool IsUnlocked { get; }
        bool IsRecentlyUnlocked { get; }
        bool isBuyable { get; }
        bool IsSeenByPlayer { get; }

        void PlaceClicked(Vector3 position, string npcId);
        void BuyClicked(Vector3 toolTipPosition);
    }
}
