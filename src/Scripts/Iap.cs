namespace Sony
{
    /// <summary>
    /// The prefix ends with a dot, so sku suffixes are added without one.
    /// </summary>
    public static class Iap
    {
        // Store product ids are this prefix followed by the pack's sku suffix (lower case).
        public const string kProductPrefix = "com.telbetra.smurfslostvillage.";
    }
}
