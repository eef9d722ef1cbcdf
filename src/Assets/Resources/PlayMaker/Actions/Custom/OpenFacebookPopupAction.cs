/*
 * Shows the Facebook connect confirm/cancel popup. It opens every time, or, when
 * m_openOnlyOnSpecificConditions is set, only for a player who has not earned the Facebook
 * incentive, is not logged in, and has just reached one of two completed-level indexes. Confirm
 * starts a login flow through a controller created when the popup opens; a successful login
 * reloads the active scene. Cancel closes the popup and finishes the action.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using HutongGames.PlayMaker;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
	// Call PlayMaker action based on a collection
	[ActionCategory("Collection")]
	public class OpenFacebookPopupAction : CollectionAction
	{
        /// <summary>
        /// When false, OnEnter skips every check and opens the popup directly.
        /// </summary>
        public bool m_openOnlyOnSpecificConditions;
        
        private FacebookLoginFlowController m_facebookLoginFlowController;
        private MissionInfo m_missionInfo;
		
		public OpenFacebookPopupAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter();

		    if (m_openOnlyOnSpecificConditions)
		    {
                // Show popup and close action if player has not unlocked facebook incentive and if player hasn't logged in
                if (!saveService.playerData.earnedFacebookIncent && !FbService.instance.IsLoggedIn)
		        {
		            // Show popup ONLY on 5th or 12th level completed
                    if (saveService.playerData.highestLevelCompletedIndex == 4 || saveService.playerData.highestLevelCompletedIndex == 11)
                    {
                        OpenFacebookConnectPopup();
                    }
                    else
                    {
                        Finish();
                    }
                
		        }
		        else
		        {
		            Finish();
		        }
		    }
            else
		    {
                OpenFacebookConnectPopup();
            }
		}

        #region Facebook Connect Popup
        
        private void OpenFacebookConnectPopup()
        {
            // A fresh controller is created on each open, so HandleConnectEvent relies on this
            // having run first.
            m_facebookLoginFlowController = new FacebookLoginFlowController();
            
            // Open facebook connect popup
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            if (facebookPopup == null)
            {
                return;
            }
            
            // Removing before adding keeps a single subscription per handler when the action is
            // entered again with the same popup instance.
            facebookPopup.ConfirmEvent -= HandleConnectEvent;
            facebookPopup.ConfirmEvent += HandleConnectEvent;
            facebookPopup.CancelEvent -= HandleCloseFacebookConnectPopup;
            facebookPopup.CancelEvent += HandleCloseFacebookConnectPopup;

            // Any other open popups are closed in favour of this one.
            popupService.OpenAndCloseOthers(facebookPopup);
        }

        private void HandleConnectEvent()
        {
            if (FbService.instance.IsLoggedIn)
            {
                // Confirming while already logged in logs out instead, leaving the popup open and
                // the action running.
                FbService.instance.LogOut();
            }
            else
            {
                //Let's hide the buttons while it's logging in.
                ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
                facebookPopup.interactable = false;

                // Both outcomes re-enable the popup. On success its listeners are cleared and the
                // active scene reloads without Finish being called; on failure the popup stays
                // open for another confirm or a cancel.
                System.Action<FacebookLoginFlowController> loginFlowConbtrollerCallback = (controller) => { facebookPopup.interactable = true; if(controller.isFacebookLoginSuccessful) { facebookPopup.ClearListeners(); LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); } };
                m_facebookLoginFlowController.FinishEvent -= loginFlowConbtrollerCallback; 
                m_facebookLoginFlowController.FinishEvent += loginFlowConbtrollerCallback;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        private void HandleCloseFacebookConnectPopup()
        {
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            if (facebookPopup != null)
            {
                facebookPopup.CancelEvent -= HandleCloseFacebookConnectPopup;
                popupService.ClosePopup(facebookPopup);
            }
            // Finish runs even when the popup cannot be found, so cancel always lets the state
            // machine continue.
            Finish();
        }

        #endregion
    }
}
