/*
 * View model for one location entry. It exposes the entry's localization id, lock, current, seen
 * and coming-soon flags, thumbnail file and unlock level. It offers GoToLocation and raises
 * LocationClickedEvent.
 */
using System;

using System;
using QuameVio.Core;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using QuameVio.Core;
using QuameVio.Windowing;
using UnityEngine;

public interface ILocationItemViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
{
    string LocationNameLocalizationId { get; }
    bool LocationIsLocked { get; }
    bool IsCurrentLocation { get; }
    string ThumbnailFilename { get; }
    bool IsLocationSeen { get; }
    /// <summary>
    /// This is the only property here with a setter, so the first-time-seen flag can be changed
    /// from outside the view model.
    /// </summary>
    bool IsLocationSeenFirstTime { get; set; }
    bool IsComingSoon { get; }
    int UnlockLevelNumber { get; }
    void GoToLocation();
    event Action LocationClickedEvent;
}
