/*
 * Decides whether any collection location has become unlockable for the level after the highest
 * completed one, then fires yesEvent or noEvent. It checks each location from the database against
 * the saved unlocked list, and adds the first location to that list if it is missing. The action
 * never calls Finish, so the fired event is what moves the state machine on.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;

public class IsLocationReadyForUnlock : CollectionAction
{
    public FsmEvent yesEvent;
    public FsmEvent noEvent;
    private const string FirstLocationId = "villageLocation";

    public IsLocationReadyForUnlock()
    {
    }

    public override void OnEnter()
    {
        // Example: highestLevelCompletedIndex 4 gives 5, so a location with RequiredLevelNumber 5
        // qualifies and one with 6 does not.
        int currentLevel = saveService.playerData.highestLevelCompletedIndex + 1; //because i want to see what we would unlock for after they beat this level.
        List<string> unlockedCollectionLocations = saveService.playerData.UnlockedCollectionLocations;
        CollectionLocationData[] allCollectionLocationData = CollectionLocationDatabase.Instance.GetAllLocations();

        int? highestRequiredLevel = null;
        string nextLocationId = null;

        //Find the next location.
        for (int i = 0; i < allCollectionLocationData.Length; ++i)
        {
            string locationId = allCollectionLocationData[i].Id;

            if(locationId == FirstLocationId)
            {
                if (!unlockedCollectionLocations.Contains(locationId))
                {
                    // Changes the saved list in place without saving it; either way, the first
                    // location is never offered as a candidate.
                    unlockedCollectionLocations.Add(locationId);
                }
                continue;
            }
            
            if (allCollectionLocationData[i].RequiredLevelNumber > currentLevel)
            {
                //not ready to unlock yet.
                continue;
            }

            if (unlockedCollectionLocations.Contains(locationId))
            {
                //already unlocked.  dont offer them the option.
                continue;
            }

            // Despite the variable's name, this keeps the candidate with the lowest required
            // level; on a tie the earlier entry wins.
            if (highestRequiredLevel == null || allCollectionLocationData[i].RequiredLevelNumber < highestRequiredLevel.Value)
            {
                highestRequiredLevel = allCollectionLocationData[i].RequiredLevelNumber;
                nextLocationId = allCollectionLocationData[i].Id;
            }
        }

        FsmEvent eventToThrow = (!string.IsNullOrEmpty(nextLocationId)) ? yesEvent : noEvent;

        Fsm.Event(eventToThrow);
    }
}
