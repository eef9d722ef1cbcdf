// A popup that shows a view model.
using QuameVio.Windowing;

namespace QuameVio.Popups {
    public interface IPopupView<T> : IPopup, IView<T> {
    }
}
