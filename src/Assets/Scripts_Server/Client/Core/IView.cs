// A view that is handed a view model to show.
namespace QuameVio.Windowing
{
    public interface IView<T>
    {
        T ViewModel { set; }
    }
}
