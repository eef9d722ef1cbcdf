/*
 * Sets the static flag asking the panes controller to show the location FTUE, then triggers its
 * locations-tab click, and finishes at once; the flag is set first so the click can see it.
 */
using UnityEngine;
using QuameVio.Lannodex;

using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    // Call PlayMaker action based on a collection
    [ActionCategory("Collection")]
    public class OpenLocationsTabJournalForFTUEAction : CollectionAction
    {

        public OpenLocationsTabJournalForFTUEAction()
        {
        }
       
        public override void OnEnter()
        {
            base.OnEnter();

            PanesController.ShouldShowLocationFTUE = true;
            PanesController.HandleLocationsTabClick();
            Finish();
        }
    }
}
