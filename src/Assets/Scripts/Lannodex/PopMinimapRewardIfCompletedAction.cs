/*
 * When the active minimap event is due a reward, pops the reward sequence, then marks the rewards
 * given and opens a completion popup with close and share options. Closing completes the event,
 * hides the minimap HUD and finishes. Sharing while offline closes all popups and shows the
 * generic no-internet message, whose callback finishes. CloseRewards copies the event's share text
 * id and image name for the share handler. With no reward due, or no completion popup, the action
 * finishes at once.
 */
using UnityEngine;
using System.Collections;
using QuameVio.Lannodex;
using QuameVio.Lannodex.CoreFramework;
using HutongGames.PlayMaker;
using QuameVio.MinimapEvent;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class PopMinimapRewardIfCompletedAction : CollectionAction
	{
		/// <summary>
		/// Filled in CloseRewards; if the event is missing at that point, these stay empty for
		/// sharing.
		/// </summary>
		private string m_minimapFBShareTextId = string.Empty;
		private string m_minimapFBShareImageFilename = string.Empty;
		
		public PopMinimapRewardIfCompletedAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter ();
			
			MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();

			if(currentEvent != null && MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent())
			{
                string rewardId = LannodexMinimapEventService.Instance.GetRewardIdForCurrentEvent();
                RewardData rewardData = RewardSystem.GetRewardDataBasedOnId(rewardId);
			    
                // CloseRewards runs when the sequence ends and continues the flow.
                hud.rewardSequenceHud.PopRewards(rewardData, RewardSequenceType.MINIMAP, currentEvent.rewardIcon, false, CloseRewards);

				Sony.Analytics.Minimap_Event(MinimapEffector.REWARDED);
			}
			else
            {
				Finish();
			}
		}
		
		private void CloseRewards()
		{
			LannodexMinimapEventService.Instance.RewardsGivenToUser();
			MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();
			if(currentEvent == null)
			{
				LogIt.Error(this,"Not sure how we are giving minimap rewards for an event that is not current?");
			}
			else
			{
				m_minimapFBShareTextId = currentEvent.facebookWinShare_id;
				m_minimapFBShareImageFilename = currentEvent.facebookWinImage_id; 
				
			}
			
			//Next up we need to show the Confirmation pop-up.
			LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");
			if(popup != null)
			{
				popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
				popup.CloseEvent += MinimapCompletedPopupOnCloseEvent;
				popup.ShareEvent -= MinimapCompletedPopupOnShareEvent;
				popup.ShareEvent += MinimapCompletedPopupOnShareEvent;
				popupService.OpenAndCloseOthers(popup);
			}
			else
			{
				//We are not showing the popup.  Just continue like usual.
				Finish();
			}
		}
		
		private void MinimapCompletedPopupOnShareEvent()
		{
			// An offline share skips the native share and goes to ReportNoInternet, which ends the
			// action.
			if(Application.internetReachability == NetworkReachability.NotReachable)
			{
				StartCoroutine(ReportNoInternet());
				return;
			}
			
			string localizedString = Localization.GetText(m_minimapFBShareTextId);
			string imagePath = ServerService.DownloadManager.Instance.GetLocalPath(m_minimapFBShareImageFilename);
			// A missing image path is logged, but the share still goes ahead.
			if(string.IsNullOrEmpty(imagePath))
			{
				LogIt.Error(this, "null imagePath when sharing");
			}
			string subject = "Lannodex Bubble Story";
			// Treats the subject text as a localization id when one exists; otherwise the raw text
			// is shared and the gap is logged.
			if(Localization.HasTextId(subject))
			{
				subject = Localization.GetText(subject);
			}
			else
			{
				LogIt.Error(this,"Missing localization for " + subject);
			}
            NativeShare.Share (localizedString, imagePath, "https://fanpage.example/", subject);
		}
		
		private IEnumerator ReportNoInternet()
		{
			popupService.CloseAllPopups();
			// Waits until no popup is open or transitioning, then for the end of a frame and a 0.2
			// second delay, before showing the no-internet message.
			yield return new WaitWhile(() =>popupService.isTransitioning || popupService.activePopup != null);
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.2f);
			NetworkServiceErrorHandler.CallGenericNoInternetEvent(Finish);
		}
		
		private void CloseMinimapCompletedPopup()
		{
			LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");
			if(popup != null)
			{
				popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
				popup.ShareEvent -= MinimapCompletedPopupOnShareEvent;
				popupService.ClosePopup(popup);		
			}
		}
		
		private void MinimapCompletedPopupOnCloseEvent()
		{
			CloseMinimapCompletedPopup();
			// Sharing leaves the popup open; only this close path completes the event and
			// finishes.
			LannodexMinimapEventService.Instance.CompleteCurrentEvent();
			hud.minimapHud.HideHUD();
			Finish();
		}
	}
}
