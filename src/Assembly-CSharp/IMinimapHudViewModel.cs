// What the minimap event HUD shows.
using QuameVio.Windowing;

public interface IMinimapHudViewModel : IViewModel
{
}
