/*
 * Pairs an item's string id with a quantity of that item.
 */
using JetBrains.Annotations;
using Lannodex.Utils;
using QuameVio.Core;
using UnityEngine;
using static GameConstants;
using static EditorOnlyPath;

public struct ItemQuantity
{
    public string itemId;
    public int quantity;
}
