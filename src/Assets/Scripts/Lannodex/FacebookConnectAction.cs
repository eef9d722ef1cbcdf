/*
 * Offers the Facebook connect popup at most once per app launch, after guard checks on the age
 * flag, Facebook service readiness and login, saved progress, and a remote constant. Each failed
 * guard logs its reason and finishes the action. Confirm disables the popup and runs a login flow;
 * success reloads the active scene, while failure or cancel closes the popup and finishes. Awake
 * must run before any confirm, because it creates the flow controller.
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
    public class FacebookConnectAction : CollectionAction
    {
        /// <summary>
        /// Static, so it is shared by every instance and kept across scene loads; it is set only
        /// once the popup has actually been opened.
        /// </summary>
        private static bool _sHasLoadedFromTitle;

        private FacebookLoginFlowController m_facebookLoginFlowController;

        public FacebookConnectAction()
        {
        }

        public override void Awake()
        {
            base.Awake();

            // Created once per action instance and reused by every confirm.
            m_facebookLoginFlowController = new FacebookLoginFlowController();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (_sHasLoadedFromTitle)
            {
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because we have alreayd loaded from the Title.");
                Finish();
                return;
            }

            if (CoppaCompliance.underThirteen)
            {
                //Dont show it to coppa compliant people.
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because of coppa.");
                Finish();
                return;
            }

            // The null check comes first so the later members are never read on a missing service.
            if (FbService.instance == null || !FbService.instance.IsInitialized || FbService.instance.IsLoggedIn)
            {
                //we are already logged in skip this.
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because FbService is not ready or we are already logged in.");
                Finish();
                return;
            }

            // -1 means no level completed, so any negative index skips the popup.
            if (saveService == null || saveService.playerData == null || saveService.playerData.highestLevelCompletedIndex < 0)
            {
                //The player has not yet completed a single level skip this.
                LogIt.Garth(this, "Not Showing Facebook Connect Popup because we can't find player data or the player has not beaten a level yet.");
                Finish();
                return;
            }

            int showOnLoad;
            // If the constant is absent, this check is skipped and the popup shows; only a present
            // value of 0 suppresses it. Example: 0 finishes, while 1 or 2 opens the popup.
            if (GameConstants.TryGetInt("FBCONNECT_INITIAL_COLLECTION_LOAD", out showOnLoad))
            {
                var boolShowOnFirstLoad = showOnLoad != 0;
                if (!boolShowOnFirstLoad)
                {
                    LogIt.Garth(this, "Not Showing Facebook Connect Popup because swrve says not to.");
                    Finish();
                    return;
                }
            }

            LogIt.Garth(this, "Opening FacebookConnect popup.");
            OpenFacebookConnectPopup();

            // Because this is set after opening, an entry that finished early at a guard still
            // lets a later entry on the same launch try again.
            _sHasLoadedFromTitle = true; //turn off.  Dont show on this launch again.
        }

        #region FacebookConnect popup

        private void OpenFacebookConnectPopup()
        {                        
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            // Handlers are added without a prior removal; CloseFacebookConnectPopup removes both.
            facebookPopup.CancelEvent += HandleCloseEvent;
            facebookPopup.ConfirmEvent += HandleConfirmEvent;

            // Moves this popup to the front of the popup queue rather than closing the others.
            popupService.OpenAndGoToFrontOfQueue(facebookPopup);
        }
       
        private void HandleCloseEvent()
        {
            CloseFacebookConnectPopup();
            Finish();
        }

        private void HandleConfirmEvent()
        {
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            facebookPopup.interactable = false;
            m_facebookLoginFlowController.FinishEvent += HandleFacebookLoginFlowEndEvent;
            m_facebookLoginFlowController.StartFlow();
        }
        
        private void HandleFacebookLoginFlowEndEvent(FacebookLoginFlowController controller)
        {
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            facebookPopup.interactable = true;

            if (controller.isFacebookLoginSuccessful)
            {
                // The success path closes the popup and reloads the scene without calling Finish.
                CloseFacebookConnectPopup();

                // Restart active scene since Facebook login may require away from scene to fb or apple service provider
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
            else
            {
                CloseFacebookConnectPopup();
                Finish();
            }
        }
        
        private void CloseFacebookConnectPopup()
        {
            ConfirmCancelPopup facebookPopup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
            facebookPopup.CancelEvent -= HandleCloseEvent;
            facebookPopup.ConfirmEvent -= HandleConfirmEvent;

            popupService.ClosePopup(facebookPopup);
        }

        #endregion
    }
}
