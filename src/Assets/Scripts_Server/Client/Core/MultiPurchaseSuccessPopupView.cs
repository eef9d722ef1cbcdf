/*
 * Shows the result of a multi-item purchase: coins go to their own text element, and the remaining
 * rewards fill a fixed array of booster slots with an icon and a quantity. Assigning ViewModel
 * runs RefreshView immediately, and OnIntroStart passes the booster count to an animator.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MultiPurchaseSuccessPopupView : ClosePopup, IView<IMultiPurchaseSuccessPopupViewModel>
{
    [SerializeField]
    IconDatabase m_iconDb = null;

    [SerializeField]
    GameObject m_coinsParentObject = null;

    [SerializeField]
    Text m_coinsText = null;

    [SerializeField]
    BoosterUIObject[] m_boosterObjects = null;

    [SerializeField]
    Animator m_boosterAnimator = null;

    IMultiPurchaseSuccessPopupViewModel m_viewModel;
    public IMultiPurchaseSuccessPopupViewModel ViewModel
    {
        private get
        {
            return m_viewModel;
        }

        set
        {
            m_viewModel = value;
            RefreshView();
        }
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();

        if (m_boosterAnimator)
        {
            // RefreshView removes the coin entry from this same list, so the count reflects
            // whatever the list holds when the intro starts.
            m_boosterAnimator.SetInteger("BoosterNumber", ViewModel.RewardData.boosters.Count);
        }
    }

    void RefreshView()
    {
        //take coins out because we show them in their own UI element
        int coinCount = 0;
        for (int i = 0; i < ViewModel.RewardData.boosters.Count; i++)
        {
            if (ViewModel.RewardData.boosters[i].booster == BoosterType.CoinsSingle)
            {
                coinCount += ViewModel.RewardData.boosters[i].quantity;
                // Removes the entry from the view model's own list and stops at the first
                // CoinsSingle match, so only that entry's quantity is counted and the booster loop
                // below does not show it.
                ViewModel.RewardData.boosters.RemoveAt(i);
                break;
            }
        }

        if (coinCount > 0)
        {
            if (m_coinsText)
            {
                m_coinsText.text = coinCount.ToString();
            }
        }
        else
        {
            if (m_coinsParentObject)
            {
                m_coinsParentObject.SetActive(false);
            }
        }

        int boosterArrayLength = m_boosterObjects.Length;
        for (int boosterIndex = 0, roClampLength = ViewModel.RewardData.boosters.Count; boosterIndex < roClampLength; ++boosterIndex)
        {
            // Rewards beyond the slot count are skipped; with 3 boosters and 2 slots, the third is
            // not shown. Slots past the reward count keep their scene state.
            if (boosterArrayLength > boosterIndex)
            {
                m_boosterObjects[boosterIndex].boosterParentObject.SetActive(true);
                // Icons are looked up by the BoosterType name.
                m_boosterObjects[boosterIndex].boosterImage.sprite = m_iconDb.GetIcon(ViewModel.RewardData.boosters[boosterIndex].booster.ToString());
                m_boosterObjects[boosterIndex].boosterQty.text = ViewModel.RewardData.boosters[boosterIndex].quantity.ToString();
            }
        }
    }

    [System.Serializable]
    struct BoosterUIObject
    {
        public GameObject boosterParentObject;
        public Image boosterImage;
        public Text boosterQty;
    }
}
