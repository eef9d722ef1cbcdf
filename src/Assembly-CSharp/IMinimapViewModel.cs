/*
 * View model for the minimap screen; it exposes the prize list and handles the play button click.
 */
using System;
using I2.Loc;
using UnityEngine;
using JetBrains.Annotations;
using QuameVio.Core;
using QuameVio.Windowing;
using UnityEngine;
using Random = UnityEngine.Random;

public interface IMinimapViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
{
    PrizeAndQuantity[] PrizeAndQuantities { get; }

    void HandlePlayButtonClicked();
}
