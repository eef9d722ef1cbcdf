/*
 * Abstract HUD view for the minimap, exposing a way to open the no-hearts popup.
 */
using QuameVio.Windowing;

public abstract class MonoMinimapHudView : BaseView<IMinimapHudViewModel>, IMinimapHudView
{
    public abstract void OpenNoHeartsPopup();
}
