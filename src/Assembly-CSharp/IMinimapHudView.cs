/*
 * HUD view bound to a minimap HUD view model; it can open the no-hearts popup.
 */
using I2.Loc;
using QuameVio.Core;
using QuameVio.Windowing;
using UnityEngine;


public interface IMinimapHudView : IView<IMinimapHudViewModel>
{
    void OpenNoHeartsPopup();
}
