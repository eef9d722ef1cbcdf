/*
 * Saves player data through the save service and finishes in the same call, with no condition or
 * callback.
 */
using UnityEngine;

using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    // Call PlayMaker action based on a collection
    [ActionCategory("Collection")]
    public class PlacematSaveAction : CollectionAction
    {
        public PlacematSaveAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            saveService.Save(false);
            Finish();
        }
    }
}
