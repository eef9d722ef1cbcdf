/*
 * Shows a one-time tutorial on the play button. On the first entry it records the FTUE key and
 * saves, places an arrow under the popup attach point, opens the HUD's play-button popup, limits
 * input to playing a level and logs an analytics event. Later entries finish at once; the
 * first-time path does not call Finish.
 */
using UnityEngine;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;

using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    // Call PlayMaker action based on a collection
    [ActionCategory("Collection")]
    public class PlayButtonFTUEAction : CollectionAction
    {
        public GameObject downArrow;
        public Vector3 localPositionForArrow;

        private const string MIVILIN_INITIAL_FTUE_PLAY_BUTTON = "lannodex_initial_ftue_play_button";

        public PlayButtonFTUEAction()
        {
        }
       
        public override void OnEnter()
        {
            base.OnEnter();

            bool alreadyShown = saveService.playerData.completedFtues.Contains(MIVILIN_INITIAL_FTUE_PLAY_BUTTON);
            if(!alreadyShown)
            {
                // Recording and saving before anything is shown means an interrupted tutorial will
                // not show again.
                saveService.playerData.completedFtues.Add(MIVILIN_INITIAL_FTUE_PLAY_BUTTON);
                saveService.Save(false);
                GameObject arrow = Object.Instantiate(downArrow) as GameObject;
                arrow.transform.SetParent(popupService.attachPoint);
                arrow.transform.localPosition = localPositionForArrow;
                arrow.transform.localScale = Vector3.one;
                hud.OpenFTUEPlayButtonPopup();
				InputLocker.allowedInputs = InputLocker.Inputs.PLAY_LEVEL;
                Sony.Analytics.Tutorial_Event("playButtonFTUE");
            }
            else
            {
                Finish();
            }
        }
    }
}
