/*
 * Fires yesEvent only when three things hold: the mission just ending has a completion dialogue,
 * the NPC it unlocks matches the NPC saved as having unspoken dialogue, and the cinematic database
 * holds that dialogue. Every other case fires noEvent, and missing services are logged.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class IsThereDialogueAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;
		
		public IsThereDialogueAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			bool isThereDialog = false;
			if (missionService == null) 
			{
				LogIt.Error("IsThereDialogueAction", "null missionService");
			}
			else
			{
				MissionInfo missionInfo = missionService.GetMissionJustEnding();
				if (missionInfo != null && !string.IsNullOrEmpty(missionInfo.dialogueIdOnComplete))
				{
					string idOfNpcToUnlock = missionInfo.unlocksMivilinId;
					
					if(saveService == null)
					{
						LogIt.Error("IsThereDialogueAction", "null SaveService");
					}
					else if(saveService.playerData == null)
					{
						LogIt.Error("IsThereDialogueAction", "null playerData");
					}
					else if(cinematicDatabase == null)
					{
						LogIt.Error("IsThereDialogueAction", "null cinematicDatabase");
					}
					else
					{
						string npcWithDialoguePendingOpen = saveService.playerData.MissionNpcDialogNotYetSpoken;
						// Because of the non-empty check, an empty unlocksMivilinId never matches.
						// Example: a saved pending id equal to unlocksMivilinId passes; any other
						// id gives noEvent.
						if (!string.IsNullOrEmpty(npcWithDialoguePendingOpen)
						    && npcWithDialoguePendingOpen == idOfNpcToUnlock)
						{
							CinematicData dialogueToShow = cinematicDatabase.GetCinematicData(missionInfo.dialogueIdOnComplete);
							isThereDialog = dialogueToShow != null;
						}
					}
				}
				else if(missionInfo != null && string.IsNullOrEmpty(missionInfo.dialogueIdOnComplete))
				{
					// A mission with no dialogue id is logged as an error and falls through to
					// noEvent.
					LogIt.Error("IsThereDialogueAction", "Null or empty dialogueIdOnComplete");
				}
			}
			
			if (isThereDialog)
			{	
				Fsm.Event(yesEvent);
			}
			else
			{
				Fsm.Event(noEvent);
			}
		}
	}
}
