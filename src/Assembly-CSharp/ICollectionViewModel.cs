/*
 * View model for the collection screen that notifies property changes. It also asks its view to
 * swap the background and to fade to and from black. Each of these events hands over an Action
 * callback.
 */
using System;

using System;
using System.Runtime.CompilerServices;
using QuameVio.Core;
using UnityEngine;
using QuameVio.Windowing;
using UnityEngine.UI;


using JetBrains.Annotations;
using static GameConstants;

public interface ICollectionViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
{
    event Action<string, bool, Action> NewBackgroundAction;
    event Action<Action> FadeToBlackRequested;
    event Action<Action> FadeFromBlackRequested;
}
