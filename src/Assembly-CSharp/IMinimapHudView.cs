using I2.Loc;
// using QuameVio.Core; (no such namespace in this game)
using QuameVio.Windowing;
using UnityEngine;


public interface IMinimapHudView : IView<IMinimapHudViewModel>
{
    void OpenNoHeartsPopup();
}
