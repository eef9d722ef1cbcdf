// The part of a player's save that holds lives: the count, extra lives, the refill timer and unlimited-lives periods.
using System;

namespace QuameVio
{
    /// <summary>
    /// All times are DateTimeOffset, so each keeps its UTC offset with the value.
    /// </summary>
    public interface IHeart
    {
        int hearts { get; set; }
        int extraHearts { get; set; }
        DateTimeOffset heartReplenishStartTime { get; set; }
        DateTimeOffset unlimitedHeartsBoosterEndTime { get; set; }
        DateTimeOffset unlimitedHeartsEventEndTime { get; set; }
    }
}
