/*
 * Holds the NPC data and price shown by the decoration detail view, plus optional callbacks for
 * buy, cancel and opening the coin shop. The view calls into it on each button press.
 */
using System;
using QuameVio.Lannodex;

public class DecorationDetailViewModel : QuameVio.Windowing.BaseViewModel, IDecorationDetailViewModel
{
    Action BuyButtonAction;
    Action CancelButtonAction;
    Action OpenCoinShopAction;

    public DecorationDetailViewModel(MivilinData _npcData, int _npcPrice, Action _buyButtonAction, Action _cancelButtonAction, Action _openCoinShopAction)
    {
        NpcData = _npcData;
        NpcPrice = _npcPrice;
        BuyButtonAction = _buyButtonAction;
        CancelButtonAction = _cancelButtonAction;
        OpenCoinShopAction = _openCoinShopAction;
    }

    public int NpcPrice { get; private set; }
    public MivilinData NpcData { get; private set; }

    /// <summary>
    /// Removes the price from the player's coins, then runs the buy action. It does not check the
    /// balance; the view calls CanUserPurchase first.
    /// </summary>
    public void BuyButtonClick() {
        QuameVio.Lannodex.MivilinInventory.RemoveCoins(NpcPrice, CoinEffector.BUYDECORATION, NpcData.mivilinId);

        if (BuyButtonAction != null)
        {
            BuyButtonAction();
        }
    }

    public void CancelButtonClick()
    {
        if (CancelButtonAction != null)
        {
            CancelButtonAction();
        }
    }

    public void OpenCoinShop()
    {
        if (OpenCoinShopAction != null)
        {
            OpenCoinShopAction();
        }
    }

    /// <summary>
    /// True when unadjusted coins are at least the price: 500 coins against a price of 500 passes,
    /// and 499 does not.
    /// </summary>
    public bool CanUserPurchase()
    {
        bool canPurchase = false;

        int unadjustedCoins = LannodexSaveService.Instance.playerData.GetUnadjustedCoins();
        if (unadjustedCoins >= NpcPrice)
        {
            canPurchase = true;
        }

        return canPurchase;
    }
   
}
