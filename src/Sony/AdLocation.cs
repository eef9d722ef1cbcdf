namespace Sony
{
    // Where a rewarded video is offered.
    public enum AdLocation
    {
        /// <summary>
        /// The default value (0); it is reported until the first ad is shown, and
        /// IsVideoReadyAndAvailable returns false for it.
        /// </summary>
        _NONE,
        INGAMEBOOSTER,
        OUTOFHEARTS,
        PRELEVELBOOSTER,
        /// <summary>
        /// Gated by allowPrelevelBooster, like PRELEVELBOOSTER.
        /// </summary>
        PRERANDOMBOOSTER,
        SECONDCHANCE,
        COLLECTIONCOINS
    }
}
