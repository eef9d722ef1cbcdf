/*
 * State behind the minimap event scene. It holds level progress, the last outcome and its time,
 * the active event and whether its rewards were given, popup flags, and the event start time, and
 * it reports prizes and completed event ids. Callers set properties and then call Save, optionally
 * asking it to sync. PlayLevel and LeaveMinimapScene move the player out of the scene.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using QuameVio.Core;
using UnityEngine;

using MinimapSceneMap = MinimapSceneLocationMap.Map;

using Random = UnityEngine.Random;

public interface IMinimapModel
{
    int HeartsRemaining { get; }

    // internal model data
    int LevelNumberCompleted { get; set; }
    string LastLevelOutcome { get; set; }
    bool RewardsGivenForActiveEvent { get; set; }
    string ActiveEventId { get; set; }
    bool FtuePopupShown { get; set; }
    /// <summary>
    /// This property is write-only: the outcome time can be set through this interface but not read
    /// back.
    /// </summary>
    DateTimeOffset LastLevelOutcomeTime { set; }
    bool RanOutOfTimePopupShown { get; set; }

    bool HasVisitedMinimapScene { get; set; }

    DateTimeOffset TimePlayerStartedEvent { get; set; }

    PrizeAndQuantity[] PrizeAndQuantities { get; }
    string[] CompletedEventIds { get; }
    int HighestMainGameLevelNumberCompleted { get; }

    string Cohort { get; }
    bool RogueLike { get; }

    void RecordEventIdAsComplete(string currentEventId);

    void Save(bool shouldSync = false);
    
    void EditorCheatResetCompletedEvents();
    
    bool GetRewardIdIsValid(string rewardId);

    void PlayLevel(string levelFilename, int levelNumber);
    void LeaveMinimapScene();
}
