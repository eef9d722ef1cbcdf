// The time the game's timed content (events, sales, challenges) is measured against, in UTC.
// No time server is known to this code, so the clock is the device's own UTC clock, available at once.
using System;

public static class ServerTime
{
    public static bool isServerTimeFetched
    {
        get { return true; }
    }

    public static DateTime GetCurrentServerDateTime()
    {
        return DateTime.UtcNow;
    }
}
