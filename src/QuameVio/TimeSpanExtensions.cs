// Countdown texts for timers (next heart, sales, unlimited hearts).
using System;

namespace QuameVio
{
    public static class TimeSpanExtensions
    {
        /// "1:05:09" with hours, else "05:09".
        public static string ToColonSeparatedString(this TimeSpan timeSpan)
        {
            // TotalHours is truncated and includes whole days, so 1 day 2h 5m 9s gives "26:05:09".
            int hours = (int)timeSpan.TotalHours;
            if (hours > 0)
            {
                return hours + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
            }
            return timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
        }

        /// The two largest units: "2d 3h", "1h 5m", "4m 9s", "9s".
        public static string ToPrettyString(this TimeSpan timeSpan)
        {
            // Only the two largest non-zero units are shown, and lower ones are dropped: 1h 0m 30s
            // gives "1h 0m". A negative span reaches the seconds-only branch.
            if (timeSpan.Days > 0)
            {
                return timeSpan.Days + "d " + timeSpan.Hours + "h";
            }
            if (timeSpan.Hours > 0)
            {
                return timeSpan.Hours + "h " + timeSpan.Minutes + "m";
            }
            if (timeSpan.Minutes > 0)
            {
                return timeSpan.Minutes + "m " + timeSpan.Seconds + "s";
            }
            return timeSpan.Seconds + "s";
        }
    }
}
