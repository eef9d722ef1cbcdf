/*
 * Declares the prize/quantity pair and the abstract contract for minimap state. The contract
 * covers heart count, the active event and whether its rewards were given, popup and scene-visit
 * flags, timing and outcome of the last level, completed event ids, and the cohort. Concrete
 * models implement the storage and decide what Save writes. Some values are read-only here, such
 * as hearts, prizes, completed ids, highest main-game level and cohort. They change only through
 * the model's own methods, such as RecordEventIdAsComplete.
 */
using System;
using UnityEngine;
using QuameVio.MinimapEvent;

/// <summary>
/// As a struct, a copy taken from PrizeAndQuantities is independent, so editing its fields does not
/// change the model's array element.
/// </summary>
public struct PrizeAndQuantity
{
    public PrizeAndQuantity(string iconId, int quantity)
    {
        IconId = iconId;
        Quantity = quantity;
    }

    public string IconId;
    public int Quantity;

}

namespace QuameVio.Minimap
{
    public abstract class BaseMinimapModel : IMinimapModel
    {
        // Currency Interface. No set.
        public abstract int HeartsRemaining { get; }

        // Minimap Stuff
        // Data has to be syncable with persistent datastore

        /// <summary>
        /// Used to track whether or not rewards have been given
        /// </summary>
        public abstract bool RewardsGivenForActiveEvent { get; set; }
        
        public abstract string ActiveEventId { get; set; }
        
        public abstract bool FtuePopupShown { get; set; }
        
        public abstract DateTimeOffset LastLevelOutcomeTime { get; set; }
        
        public abstract bool RanOutOfTimePopupShown { get; set; }
        
        public abstract bool HasVisitedMinimapScene { get; set; }
        
        public abstract DateTimeOffset TimePlayerStartedEvent { get; set; }

        public abstract PrizeAndQuantity[] PrizeAndQuantities { get; }
        
        public abstract string[] CompletedEventIds { get; }

        public abstract int HighestMainGameLevelNumberCompleted { get; }
                
        public abstract string Cohort { get; }

        public abstract bool RogueLike { get; }
        /// <summary>
        /// Adds to the set that CompletedEventIds exposes, since that property has no setter.
        /// </summary>
        public abstract void RecordEventIdAsComplete(string currentEventId);
        
        /// <summary>
        /// The default false comes from the static type used at the call site, so callers through
        /// this class or its interface may get different defaults.
        /// </summary>
        public abstract void Save(bool shouldSync = false);
        public abstract void EditorCheatResetCompletedEvents();
        public abstract bool GetRewardIdIsValid(string rewardId);

        public abstract void PlayLevel(string levelFilename, int levelNumber);
        public abstract void LeaveMinimapScene();

        public abstract int LevelNumberCompleted { get; set; }
        
        public abstract string LastLevelOutcome { get; set; }
    }
}
