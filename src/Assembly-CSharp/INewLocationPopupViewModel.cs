/*
 * View model for the popup that announces a new location. It gives the localized display name and
 * a thumbnail sprite that callers may assign.
 */
using System.Diagnostics;
using QuameVio.Core;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Windowing;

using JetBrains.Annotations;
using STP.Logging;
using TMPro;
using DebugUtil = UnityEngine.Debug;

public interface INewLocationPopupViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
{
    string LocalizedPrettyName { get; }
    Sprite LocationThumbnailSprite { get; set; }
}
