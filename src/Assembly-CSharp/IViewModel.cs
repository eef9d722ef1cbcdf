// Marker for a view model: what a view shows and the actions it can ask for.
namespace QuameVio.Windowing
{
    public interface IViewModel
    {
    }
}
