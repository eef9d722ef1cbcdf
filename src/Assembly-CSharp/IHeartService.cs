/*
 * Contract for the heart service. It reports regular, extra and maximum hearts, and
 * unlimited-heart state from a booster or an event, with the time each has left. It gives
 * regeneration timing and lets callers remove, add or refill hearts. HeartCountChanged announces
 * the new count.
 */
using System;

using System;
using JetBrains.Annotations;
using QuameVio.Core;
using UnityEngine;
using static GameConstants;

using Random = UnityEngine.Random;

public interface IHeartService
{
    event Action<int> HeartCountChanged;

    int heartsRemaining { get; }
    int extraHearts { get; }
    int maxHearts { get; }
    bool isUnlimitedHeartsActive { get; }
    bool isUnlimitedHeartsBoosterActive { get; }

    bool isUnlimitedHeartsEventActive { get; }
    TimeSpan? unlimitedHeartsBoosterTimeLeft { get; }
    TimeSpan? unlimitedHeartsEventTimeLeft { get; }
    TimeSpan? timeUntilNextHeart { get; }
    TimeSpan totalHeartRegenTime { get; }

    bool RemoveHeart();
    bool AddHeart();
    void FillHearts();
}
