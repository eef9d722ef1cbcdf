/*
 * Branches to yesEvent for a fresh player, meaning one with highestLevelCompletedIndex -1 who has
 * not played the flagged FTUE level, and to noEvent otherwise, finishing in both cases. The
 * completed-FTUE key is read here only for the log line.
 */
using UnityEngine;
using System.Collections;
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class InitialFTUEAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;
		
		private CinematicPopup m_dialoguePopup;
		
		private const string INITIAL_FTUE_KEY = "lannodex_intial_ftue";

		public InitialFTUEAction()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			bool initialFtueHasRunBefore = saveService.playerData.completedFtues.Contains(INITIAL_FTUE_KEY);

			LogIt.Log(Time.frameCount + " InitialFTUEAction got initialFtueHasRunBefore: " + initialFtueHasRunBefore + " and highestLevelCompletedIndex: " + saveService.playerData.highestLevelCompletedIndex);
			// Both conditions must hold; a player who has completed any level, or has played that
			// level, gets noEvent.
			bool canFillGame = !saveService.playerData.smurfetteFtueLevelPlayed && (saveService.playerData.highestLevelCompletedIndex == -1);

			if(canFillGame)
			{
				Fsm.Event(yesEvent);
				Finish();
			}
			else
			{
				Fsm.Event(noEvent);
				Finish();
			}
		}
		
		/// <summary>
		/// Locks all input, waits for the delay, then runs the cinematic in its popup. A missing
		/// database, popup service, popup or cinematic logs an error, fires noEvent and finishes.
		/// </summary>
		private IEnumerator StartFTUEAfterDelay(float delay)
		{
			InputLocker.allowedInputs = InputLocker.Inputs.NONE;
			yield return new WaitForSeconds(delay);
					
			if(cinematicDatabase == null || popupService == null)
			{
				LogIt.Error(this,"null cinematicDatabase or popupService");
				Fsm.Event(noEvent);
				Finish();
				yield break;
			}
			
			CinematicData cData = cinematicDatabase.GetCinematicData("PapaMivilinFTUE");
			m_dialoguePopup = popupService.GetPopup<CinematicPopup>("CinematicPopup");
			
			if(m_dialoguePopup == null || cData == null)
			{
				LogIt.Error(this,"null m_dialoguePopup or cData");
				Fsm.Event(noEvent);
				Finish();
				yield break;
			}			
			
			// Removing before adding keeps a single DoneEvent subscription.
			m_dialoguePopup.DoneEvent -= HandleDoneEvent;
			m_dialoguePopup.DoneEvent += HandleDoneEvent;
			
			m_dialoguePopup.RunCinematic(cData);
			popupService.OpenAndCloseOthers(m_dialoguePopup);
		} 
		
		private void HandleDoneEvent()
		{
			// Unsubscribing first makes the handler run once; yesEvent fires only after the key
			// has been recorded and saved.
			m_dialoguePopup.DoneEvent -= HandleDoneEvent;
			popupService.ClosePopup(m_dialoguePopup);
			saveService.playerData.completedFtues.Add(INITIAL_FTUE_KEY);
			saveService.Save(false);
			Fsm.Event(yesEvent);
		}		
	}
}
