// What happened in the coin store (storeEvent analytics).
public enum StoreEffectorEnum
{
    /// <summary>
    /// Appending values keeps the ordinals of existing ones unchanged.
    /// </summary>
    OPEN,
    ATTEMPT,
    PURCHASE,
    FAIL,
    CLOSE
}
