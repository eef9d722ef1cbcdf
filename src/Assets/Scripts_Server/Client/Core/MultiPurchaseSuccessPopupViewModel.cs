using QuameVio.Windowing;
using QuameVio.Lannodex;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
	//all viewmodels need to implement their own IViewModel type for their view to use. If you don't have any methods, that's ok. Just leave it as an empty inheritance of IViewModel.
	public class MultiPurchaseSuccessPopupViewModel : BaseViewModel, IMultiPurchaseSuccessPopupViewModel
    {
        private RewardData m_rewardData;

        public MultiPurchaseSuccessPopupViewModel(RewardData _rewardData)
        {
            m_rewardData = _rewardData;
        }

        public RewardData RewardData {
            get {
                return m_rewardData;
            }
        }
	}
}
