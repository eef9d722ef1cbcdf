// What the multi-item purchase success popup shows: the purchased rewards.
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    public interface IMultiPurchaseSuccessPopupViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        RewardData RewardData { get; }
    }
}
