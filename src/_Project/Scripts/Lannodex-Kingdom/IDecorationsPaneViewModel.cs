// What the decorations shop pane shows per location and the actions it passes on.
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface IDecorationsPaneViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Takes the same arguments as INpcItemViewModel.PlaceClicked.
        /// </summary>
        void PlaceDecoration(Vector3 position, string npcId);
        void OpenCoinShop();
        void PaneLoaded();
        int GetUnseenNpcCountForLocation(string locationId);
        string GetRecentlyUnlockedId(string location);
        /// <summary>
        /// Uses the same location id that GetRecentlyUnlockedId takes.
        /// </summary>
        void ClearRecentlyUnlockedId(string locationId);
        /// <summary>
        /// Takes an item of the kind GetDecorationsForLocation returns, together with a position.
        /// </summary>
        void BuyDecoration(DecorationsPaneViewModel.DecorationItemData itemData, Vector3 position);
        void InfoButtonClicked();
        List<DecorationsPaneViewModel.DecorationItemData> GetDecorationsForLocation(string locationId);
        void HandleTabClickedEvent(string locationId);
        bool IsLocationUnlocked(string locationId);
        string GetCurrentLocation();
        bool IsStoreFTUEShown();
    }
}
