using JetBrains.Annotations;
// using Lannodex.Utils; (no such namespace in this game)
// using QuameVio.Core; (no such namespace in this game)
using UnityEngine;
using static GameConstants;
using static EditorOnlyPath;

public struct ItemQuantity
{
    public string itemId;
    public int quantity;
}
