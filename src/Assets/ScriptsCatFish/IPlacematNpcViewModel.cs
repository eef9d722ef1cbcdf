// One character on the placemat: where it stands and walks, what it does, and what its view asks for.
using System;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface IPlacematNpcViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        bool PickUpAndStorageEnabled { get; }
        /// <summary>
        /// Settable alongside TilePosition, so callers can hold a destination tile apart from the
        /// tile the character stands on now.
        /// </summary>
        int2 TargetTilePosition { get; set; }
        int2 TilePosition { get; set; }
        CollectNpcAnimController ExistingAnimController { get; set; }
        bool BlockedFromDropping { get; set; }
        bool NpcFinishedStorageAnimation { get; set; }
        bool IsWalking { get; set; }
        /// <summary>
        /// Set by callers together with IsWalking; the interface sets no rule on the vector's
        /// length.
        /// </summary>
        Vector2 Direction { get; set; }
        float EarliestWalkTime { get; set; }
        bool ShouldWave { get; set; }
        string UniqueNpcId { get; }
        Vector2 PlacematLocalPosition { get; set; }
        /// <summary>
        /// A settable callback that takes a CoinBag: callers supply what it does, and implementers
        /// decide when to invoke it.
        /// </summary>
        Action<CoinBag> RequestSpawnCoinBagAsync { get; set; }
        string NpcTypeId { get; }
        bool IsPickedUp { get; set; }
        bool TriggerDestroy { get; set; }
        RectTransform ScalerParent { get; }

        /// <summary>
        /// The only method here; it takes nothing and returns nothing, so any outcome shows through
        /// the properties and change notifications.
        /// </summary>
        void ForceTapBag();
    }
}
