/*
 * Drives one Facebook login attempt from start to end. StartFlow marks the flow active and
 * subscribes to the login service's success, failure and cancel events. Success stores the user id
 * and syncs player data, and the sync result decides whether a one-time coin reward popup is
 * shown. Every path ends in EndFlow, which clears isActive and raises FinishEvent. The login
 * handlers are removed before that, so later login events from the shared service no longer reach
 * this instance.
 */
using UnityEngine;
using QuameVio.Popups;
using System;

namespace QuameVio.Lannodex
{
    public class FacebookLoginFlowController
    {
        #region Events

        public event Action<FacebookLoginFlowController> FinishEvent;

        #endregion Events

        #region Properties

        private LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }
        private IPopupService PopupService { get { return NewPopupService.Instance; } }

        public bool isActive { get; private set; }
        public bool isFacebookLoginSuccessful { get; private set; }

        #endregion Properties

        /// <summary>
        /// Read permissions requested at login.
        /// </summary>
        private string[] mivilinDesiredPermissions = new string[3]
        {
            "public_profile",
            "email",
            "user_friends"
        };

        #region Data

        /// <summary>
        /// Read from game constants when sync succeeds; zero or less skips the reward popup.
        /// </summary>
        private int m_facebookLoginRewardAmount;

        #endregion Data

        #region Public Methods

        public void StartFlow()
        {
            isActive = true;
            StartFacebookLoginFlow();
        }

        #endregion Public Methods

        #region Private Methods

        private void EndFlow()
        {
            isActive = false;
            if (FinishEvent != null)
            {
                FinishEvent(this);
            }
        }

        private void StartFacebookLoginFlow()
        {
            // Handlers are attached before Login so that a result raised during the call is not
            // missed.
            FbService.instance.LoginSuccessEvent += OnFacebookLoginSuccess;
            FbService.instance.LoginFailedEvent += OnFacebookLoginFailed;
            FbService.instance.LoginCancelledEvent += OnFacebookLoginCanceled;
            FbService.instance.Login(mivilinDesiredPermissions);
        }

        private void OnFacebookLoginSuccess()
        {
            SaveService.SetFacebookUser(FbService.instance.UserID);
            SaveService.SyncPlayerData(OnSyncPlayerDataResult);
            isFacebookLoginSuccessful = true;
        }

        /// <summary>
        /// Login handlers are detached first on every sync outcome. The reward popup appears only
        /// after a successful sync, when the incentive was not yet earned and the configured amount
        /// is positive.
        /// </summary>
        private void OnSyncPlayerDataResult(bool isSuccessful)
        {
            EndFacebookLoginFlow();
            if (isSuccessful)
            {
                m_facebookLoginRewardAmount = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");

                if (SaveService.playerData.earnedFacebookIncent || m_facebookLoginRewardAmount <= 0)
                {
                    EndFlow();
                }
                else
                {
                    OpenFacebookLoginIncentivePopup();
                }
            }
            else
            {
                Debug.LogWarning("Syncing Failed.");
                EndFlow();
            }
        }

        private void OnFacebookLoginFailed(string errorMessage)
        {
            isFacebookLoginSuccessful = false;
            EndFacebookLoginFlow();
            EndFlow();
        }

        private void OnFacebookLoginCanceled()
        {
            isFacebookLoginSuccessful = false;
            EndFacebookLoginFlow();
            EndFlow();
        }

        private void EndFacebookLoginFlow()
        {
            FbService.instance.LoginSuccessEvent -= OnFacebookLoginSuccess;
            FbService.instance.LoginFailedEvent -= OnFacebookLoginFailed;
            FbService.instance.LoginCancelledEvent -= OnFacebookLoginCanceled;
        }

        #endregion Private Methods

        #region Facebook login incentive popup

        private void OpenFacebookLoginIncentivePopup()
        {
            PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
            popup.CloseEvent += OnFacebokLoginIncentivePopupConfirmClicked;
            popup.quantity = m_facebookLoginRewardAmount;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Marks the incentive earned, grants the coins and saves before closing, so the reward is
        /// persisted only on confirm.
        /// </summary>
        private void OnFacebokLoginIncentivePopupConfirmClicked()
        {
            SaveService.playerData.earnedFacebookIncent = true;
            MivilinInventory.AddCoins(m_facebookLoginRewardAmount, CoinEffector.GIFTFBCONNECT);
            SaveService.Save(true);

            CloseFacebookLoginIncentivePopup();

            EndFlow();
        }

        private void CloseFacebookLoginIncentivePopup()
        {
            // Looked up by the same key as when opening, so the handler removed is the one added.
            PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
            popup.CloseEvent -= OnFacebokLoginIncentivePopupConfirmClicked;
            PopupService.ClosePopup(popup);
        }

        #endregion Facebook login incentive popup
    }
}
