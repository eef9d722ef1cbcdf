/*
 * Count change for one item: its quantity before and after an update, plus the total.
 */
using UnityEngine;

public struct ItemProgress
{
    public string stringId;
    public int beforeQuantity;
    public int afterQuantity;
    public int totalQuantity;
}
