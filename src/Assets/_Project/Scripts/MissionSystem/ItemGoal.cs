/*
 * Holds one item target: a name, the total quantity required and the current count. Equality
 * compares all three fields, while the hash uses only the name, which stays consistent because
 * equal goals always share a name.
 */
using System;

public struct ItemGoal : IEquatable<ItemGoal>
{
	public string itemName;
	public int totalQuantity;
	public int currentQuantity;

	public ItemGoal(ItemGoal toClone)
	{
		itemName = toClone.itemName;
		totalQuantity = toClone.totalQuantity;
		currentQuantity = toClone.currentQuantity;
	}

	public override int GetHashCode()
	{
		return itemName.GetHashCode();
	}

	public bool Equals(ItemGoal other)
	{
		return itemName == other.itemName &&
			totalQuantity == other.totalQuantity &&
			currentQuantity == other.currentQuantity;
	}
}
