// What the decoration detail popup shows (the decoration and its price) and the clicks it passes on.
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    public interface IDecorationDetailViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        int NpcPrice { get; }
        MivilinData NpcData { get; }

        void BuyButtonClick();
        void CancelButtonClick();
        void OpenCoinShop();
        bool CanUserPurchase();
    }
}
