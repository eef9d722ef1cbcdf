/*
 * A PlayMaker action that waits until no popup is open or transitioning, then shows a cinematic
 * dialogue once per state entry. It takes the dialogue id from the mission just ending or, when
 * forced, from a set id or an FSM string variable. The action finishes only when the popup raises
 * its done event, which detaches the handler and closes the popup.
 */
using HutongGames.PlayMaker;
using LitJson;
using QuameVio.ExampleProject;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class DoDialogueAction : CollectionAction
    {
        public bool m_forceDialogueAction;
        public string m_forcedDialogueId;

        /// <summary>
        /// Reset in OnEnter, so the cinematic opens only once each time the state is entered.
        /// </summary>
        bool m_hasRun;

        public DoDialogueAction() { }

        public override void OnEnter()
        {
            base.OnEnter();

            m_hasRun = false;

        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if ( m_hasRun ) {
                return;
            }

            // Returning here retries on a later frame, so the cinematic waits for other popups to
            // clear.
            if ( popupService.isTransitioning || popupService.activePopup != null ) {
                return;
            }

            CinematicData cData;

            if ( !m_forceDialogueAction ) {

                MissionInfo mInfo = missionService.GetMissionJustEnding();

                if ( mInfo == null ) {
                    LogIt.Error( "DoDialogueAction", "Received null mInfo." );
                    Finish();
                    return;
                }

                cData = cinematicDatabase.GetCinematicData( mInfo.dialogueIdOnComplete );

                if ( cData == null ) {
                    LogIt.Error( "DoDialogueAction", "null cData for " + mInfo.dialogueIdOnComplete );
                }
			} else {

                string dialogueId = m_forcedDialogueId;
                // An empty forced id falls back to the "unlockNPCDialog" string on the NPC unlock
                // FSM.
                if ( string.IsNullOrEmpty( dialogueId ) ) {
                    dialogueId = collectionController.NpcUnlockDialogueFSM.FsmVariables.FindFsmString( "unlockNPCDialog" ).Value;
                }

                if ( string.IsNullOrEmpty( dialogueId ) ) {
                    LogIt.Error( "DoDialogueAction", "You have selected to force a dialog to happen but the dialog id is either null or empty." );
                    Finish();
                    return;
                }

                cData = cinematicDatabase.GetCinematicData( dialogueId );

                if ( cData == null ) {
                    LogIt.Error( "DoDialogueAction", "null cData for m_forcedDialogueId " + dialogueId );
                }
			}

            OpenDialogPopup( cData );
            // Set after opening so later updates return early while the cinematic plays.
            m_hasRun = true;
        }

        void OpenDialogPopup( CinematicData cinematicData )
        {
            CinematicPopup popup = popupService.GetPopup<CinematicPopup>( "CinematicPopup" );
            // The handler is attached before the cinematic runs, and CloseDialogPopup detaches it
            // again.
            popup.DoneEvent += HandleDoneEvent;
            popup.RunCinematic( cinematicData );
            popupService.OpenAndGoToFrontOfQueue( popup );
        }

        void HandleDoneEvent()
        {
            CloseDialogPopup();
            Finish();
        }

        void CloseDialogPopup()
        {
            Debug.LogError( "CloseDialogPopup: " + Time.frameCount );
            CinematicPopup popup = popupService.GetPopup<CinematicPopup>( "CinematicPopup" );
            // Detaching keeps this action's handler from running again if the popup raises
            // DoneEvent later.
            popup.DoneEvent -= HandleDoneEvent;
            popupService.ClosePopup( popup );

        }
    }
}
