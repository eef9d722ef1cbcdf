/*
 * Starts a timed sale for a newly reached location unless a sale is still running. The save
 * service's player data holds the sale state as a location id and an end time stored as DateTime
 * ticks. That end time is compared with server time, and the sale length in hours comes from the
 * LOCATION_SALE_TIME game constant. A missing input or missing config makes it return without
 * changing anything.
 */
using System;
using QuameVio.Lannodex;

public static class CollectionLocationHelper
{
    public static void StartLocationSaleIfNoneRunning(string newLocationIdForSale, LannodexSaveService saveService)
    {
        if (string.IsNullOrEmpty(newLocationIdForSale))
        {
            LogIt.Error(nameof(CollectionLocationHelper), "Cannot start a new location sale for a missing newLocationIdForSale");
            return;
        }

        if (saveService == null || saveService.playerData == null)
        {
            LogIt.Error(nameof(CollectionLocationHelper), "Cannot start a new location sale with missing playerData");
            return;
        }

        // A sale counts as running only while an id is stored and its end time is still ahead. For
        // example, with an end of 12:00 and a server time of 12:01, the sale is finished and gets
        // replaced.
        bool isLocationSaleRunning = !string.IsNullOrEmpty(saveService.playerData.NewLocationIdForSale);
        // Ticks of 0 give DateTime.MinValue, so an end time that was never set is always in the
        // past.
        DateTime locationSaleEndTime = new DateTime(saveService.playerData.NewLocationSaleEndTime);
        DateTime currentTime = ServerTime.GetCurrentServerDateTime();
        bool isSaleTimerFinished = currentTime > locationSaleEndTime;
        bool isASaleAlreadyRunning = isLocationSaleRunning && !isSaleTimerFinished;

        if (isASaleAlreadyRunning) 
        {
            return;
        }

        // restart the sale
        if (!GameConstants.ConstantsLoaded)
        {
            return;
        }

		int saleTimeHours;
        if (!GameConstants.TryGetInt("LOCATION_SALE_TIME", out saleTimeHours))
        {
            return;
        }

        // The constant is in hours: 48 gives two days. Zero or a negative value leaves the stored
        // sale untouched.
        TimeSpan saleLength = new TimeSpan(saleTimeHours, 0, 0);
        if (saleLength <= TimeSpan.Zero)
        {
            return;
        }

        saveService.playerData.NewLocationIdForSale = newLocationIdForSale;
        // The end time is based on server time, the same clock the running check above uses.
        DateTime newEndTime = currentTime + saleLength;
        saveService.playerData.NewLocationSaleEndTime = newEndTime.Ticks;
        LogIt.Garth(nameof(CollectionLocationHelper), "Set new location sale for " + newLocationIdForSale + " to end at " + newEndTime);
    }
}
