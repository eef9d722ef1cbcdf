/*
 * Runs a one-time booster inventory migration guarded by the discontinuedBoostersCreditGiven flag.
 * Stacks of discontinued boosters are converted or topped up, current boosters are granted by
 * unlock level, and the flag is saved so later entries skip the block. If anything was granted, a
 * confirm popup is shown and the action finishes when the player confirms it; otherwise the action
 * finishes at once.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[HutongGames.PlayMaker.ActionCategory("Collection")]
	public class CreditDiscontinuedBoostersAction : CollectionAction
	{
		public CreditDiscontinuedBoostersAction() { }

		public override void OnEnter()
		{
			base.OnEnter();

			bool give = false;

			if (!saveService.playerData.discontinuedBoostersCreditGiven)
			{
				//Give MoreBubbless
				int moreBubblesCount = saveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
				if (moreBubblesCount > 0)
				{
					// Adds a quantity equal to the current count without removing anything, so a
					// stack of 3 gets another 3 added.
					saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, moreBubblesCount);
					give = true;
				}

				//Give Vertical Zaps
				int aimLineCount = saveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline);
				if (aimLineCount > 0)
				{
					// The old stack is cleared first, then the same count is credited as the
					// replacement type; for example, 4 Aimline become 4 VerticalZap.
					saveService.playerData.boosterInventory.RemoveAll(BoosterType.Aimline);
					saveService.playerData.boosterInventory.Add(BoosterType.VerticalZap, aimLineCount);
					give = true;
				}

				//Give More Bubbles
				int queueExtendLineCount = saveService.playerData.boosterInventory.GetQuantity(BoosterType.QueueExtend);
				if (queueExtendLineCount > 0)
				{
					saveService.playerData.boosterInventory.RemoveAll(BoosterType.QueueExtend);
					saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, queueExtendLineCount);
					give = true;
				}

				//Give Super Fill
				int superFillCount = saveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
				if (superFillCount > 0) {
					saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, superFillCount);
					give = true;
				}

				if (boosterDatabase.boosters.Length > 0) { 
					for (int i = 0; i < boosterDatabase.boosters.Length; ++i) {
						BoosterData boosterData = boosterDatabase.boosters[i];

						// Discontinued types and RainbowBubble get no level-based grant.
						if (boosterData.boosterType == BoosterType.Aimline ||
						    boosterData.boosterType == BoosterType.QueueExtend ||
						    boosterData.boosterType == BoosterType.SuperFill ||
						    boosterData.boosterType == BoosterType.RainbowBubble)
							continue;
						
						// highestLevelCompletedIndex is zero-based. With index 4, levelsCompleted
						// is 5, so a booster whose unlock level is 4 passes (5 >= 5) and 2 of it
						// are granted.
						int levelsCompleted = saveService.playerData.highestLevelCompletedIndex + 1; 
						if (levelsCompleted >= boosterData.levelNumberCompletedToUnlock + 1)
						{
							saveService.playerData.boosterInventory.Add(boosterData.boosterType, 2);
							give = true;
						}
					}
				}

				// The flag is set and saved even when nothing was granted, so the migration runs
				// at most once per save.
				saveService.playerData.discontinuedBoostersCreditGiven = true;
				saveService.Save(false);
			}

			if (give)
			{
				OpenUpdatedBoostersPopup();
			}
			else
			{
				Finish();
			}
		}

		void OpenUpdatedBoostersPopup()
		{
			ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>( "BoostersUpdatedPopup" );
			popup.ConfirmEvent += BoostersUpdatedPopupOnConfirmEvent;
			popupService.OpenAndCloseOthers( popup );
		}

		void BoostersUpdatedPopupOnConfirmEvent()
		{
			CloseUpdatedBoostersPopup();
		}

		void CloseUpdatedBoostersPopup()
		{
			ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("BoostersUpdatedPopup");
			popup.ConfirmEvent -= BoostersUpdatedPopupOnConfirmEvent;
			popupService.ClosePopup( popup );

			Finish();
		}
	}
}
