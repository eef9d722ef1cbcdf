namespace QuameVio.Purchasing
{
    // The steps of one purchase attempt, in order (iapEvent analytics "placement").
    public enum IapStep
    {
        /// <summary>
        /// Failures before the store is called are reported at SendingToUnityIap.
        /// </summary>
        IapRequested,
        SendingToUnityIap,
        UnityIapSuccess,
        SendingToValidate,
        TellGameToFulfill,
        GameHasFulfilled,
        FulfillmentReportedToUnityIap
    }
}
