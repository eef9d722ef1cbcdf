/*
 * Holds the display state of one NPC entry and passes its place and buy clicks to callbacks given
 * at construction. The two constructors differ only in that the second also sets QuantityStored,
 * which the first leaves at 0. BuyClicked either opens a tooltip or calls the buy callback,
 * depending on the price.
 */
using System;
using System.Text;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using ToolTips = QuameVio.ToolTips;

public class NpcItemViewModel : BaseViewModel, INpcItemViewModel
{
    public MivilinData NpcData { get; private set; }

    public int NpcPrice { get; private set; }

    public bool IsStored { get; private set; }

    public int QuantityStored { get; private set; }
    
    public bool IsInitDone { get; set; }

    public bool IsUnlocked { get; private set; }
    
    public bool IsRecentlyUnlocked { get; private set; }

    public bool isBuyable { get; private set; }

    public bool IsSeenByPlayer { get; private set; }   
    
    
    public NpcItemViewModel(MivilinData _npcData, int _npcItemPrice, bool _isStored, bool _isUnlocked,
        bool _isBuyable, bool _isRecentlyUnlocked, bool _isSeenByPlayer,
        Action<Vector3, string> _placeClickedCallbackAction, Action _buyClickedCallbackAction)
    {
        NpcData = _npcData;
        NpcPrice = _npcItemPrice;
        IsStored = _isStored;
        IsUnlocked = _isUnlocked;
        // The entry counts as buyable if the flag says so or the price is positive. For example,
        // false with price 50 gives true, and false with price 0 gives false.
        isBuyable = _isBuyable || NpcPrice > 0;
        IsRecentlyUnlocked = _isRecentlyUnlocked;
        IsSeenByPlayer = _isSeenByPlayer;
        PlaceClickedEvent = _placeClickedCallbackAction;
        BuyButtonClickedEvent = _buyClickedCallbackAction;
    }
    
    public NpcItemViewModel(MivilinData _npcData, int _npcItemPrice, bool _isStored, int quantityStored, bool _isUnlocked, bool _isBuyable,
        bool _isRecentlyUnlocked, bool _isSeenByPlayer, Action<Vector3, string> _placeClickedCallbackAction, Action _buyClickedCallbackAction)
        {
        NpcData = _npcData;
        NpcPrice = _npcItemPrice;
        IsStored = _isStored;
        QuantityStored = quantityStored;
        IsUnlocked = _isUnlocked;
        isBuyable = _isBuyable || NpcPrice > 0;
        IsRecentlyUnlocked = _isRecentlyUnlocked;
        IsSeenByPlayer = _isSeenByPlayer;
        PlaceClickedEvent = _placeClickedCallbackAction;
        BuyButtonClickedEvent = _buyClickedCallbackAction;
    }

    /// <summary>
    /// Both events are private and set only by the constructors, so each instance has at most the
    /// one handler it was built with.
    /// </summary>
    private event Action<Vector3, string> PlaceClickedEvent;

    private event Action BuyButtonClickedEvent;

    public void PlaceClicked(Vector3 position, string npcId)
    {
        // Without a place callback, the click is ignored.
        if (PlaceClickedEvent != null)
        {
            PlaceClickedEvent(position, npcId);
        }
    }

    public void BuyClicked(Vector3 toolTipPosition)
    {
        // A price of zero or less never reaches the buy callback. Instead, the tooltip fetched
        // from ToolTipService has its text id overwritten and is opened at the given position.
        if(NpcPrice <= 0)
        {
            ToolTips.ToolTipText purchaseUniqueNPCTooltip = ToolTips.ToolTipService.instance.GetToolTip<ToolTips.ToolTipText>("MaxMivilinText");
            purchaseUniqueNPCTooltip.toolTipText.id = "PurchaseUniqueNPC_DecorationPaneItem";
            ToolTips.ToolTipService.instance.OpenAt(purchaseUniqueNPCTooltip, toolTipPosition);
            return;
        }
        
        if(BuyButtonClickedEvent != null)
        {
            BuyButtonClickedEvent();
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder("NpcItemViewModel");
        sb.Append(" (");
        // NpcData must be non-null here, or this line throws.
        sb.Append(NpcData.mivilinId);
        sb.Append(", IsStored ");
        sb.Append(IsStored);
        sb.Append(", QuantityStored ");
        sb.Append(QuantityStored);
        sb.Append(", IsUnlocked ");
        sb.Append(IsUnlocked);
        sb.Append(", IsBuyable ");
        sb.Append(isBuyable);
        sb.Append(")");
        return sb.ToString();
    }
}
