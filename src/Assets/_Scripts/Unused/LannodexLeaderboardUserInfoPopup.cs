/*
 * Shows a leaderboard player's name, rank, level and profile picture, and lets the viewer send
 * that player a heart or raise an event that carries the player's data. Init must run before the
 * buttons are used, because both handlers read the data it stores. Button listeners are attached
 * on intro and removed on outro, so reopening the popup does not stack them.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {

    public class LannodexLeaderboardUserInfoPopup : ClosePopup {
        [SerializeField]
        private UnityEngine.UI.Text m_userName, m_userRank;
        [SerializeField]
        private UnityEngine.UI.Image m_userFBSprite;
        [SerializeField]
        private UnityEngine.UI.Text m_userLevel;
        [SerializeField]
        private UnityEngine.UI.Button m_heartButton, m_homeButton;

        /// <summary>
        /// A second listener is still added. Adding it only logs an error.
        /// </summary>
        public event Action<LeaderboardUserInfoData> OpenCollectionFriendsEvent {
            add {
                if (m_openCollectionFriendsEvent != null) {
                    LogIt.Error(this, "Adding another listener to OpenCollectionFriendsEvent");
                }
                m_openCollectionFriendsEvent += value;
            }
            remove {
                m_openCollectionFriendsEvent -= value;
            }
        }
        private event Action<LeaderboardUserInfoData> m_openCollectionFriendsEvent;

        /// <summary>
        /// Leftover listeners are reported as a warning, then dropped before the base class clears
        /// its own.
        /// </summary>
        public override void ClearListeners() {
            if (m_openCollectionFriendsEvent != null) {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }
            m_openCollectionFriendsEvent = null;
            base.ClearListeners();
        }

        private LeaderboardUserInfoData PlayerData { get; set; }

        public void Init(LeaderboardUserInfoData data) {
            PlayerData = data;

            m_userName.text = PlayerData.FbUserName;
            m_userRank.text = PlayerData.Rank.ToString();
            m_userLevel.text = PlayerData.Level.ToString();

            // The texts are set right away, while the picture arrives later through
            // HandlePictureCallback.
            FbService.instance.GetProfilePicture(PlayerData.FacebookId, HandlePictureCallback);
        }

        protected override void OnIntroStart() {
            m_heartButton.onClick.AddListener(HandleHeartButtonClick);
            m_homeButton.onClick.AddListener(HandleHomeButtonClick);
            base.OnIntroStart();
        }

        protected override void OnOutroStart() {
            m_heartButton.onClick.RemoveListener(HandleHeartButtonClick);
            m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
            base.OnOutroStart();
        }

        private void HandleHeartButtonClick() {
            // Nothing is sent unless the service allows a heart to this player. The notification
            // is skipped, with an error logged, when TransactionalManager has no instance.
            if (FbService.instance.CanSendLifeToFriend(PlayerData.FacebookId)) {
                FbService.instance.SendHeartsToListOfFriends(new System.Collections.Generic.List<string>() { PlayerData.FacebookId }, HandleHeartsSendToFriends);
                if (TransactionalManager.instance == null) {
                    LogIt.Error(this, "null TransactionalManager");
                } else {
                    TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent, new System.Collections.Generic.List<string>() { PlayerData.FacebookId }, null);
                }
            }
        }

        private void HandleHomeButtonClick() {
            // Without a listener, the click only logs an error.
            if (m_openCollectionFriendsEvent == null) {
                LogIt.Error(this, "No one noticed we want to go home");
            } else {
                m_openCollectionFriendsEvent(PlayerData);
            }
        }

        private void HandlePictureCallback(string s, Texture2D image) {
            if (image != null) {
                // The sprite covers the whole texture with a centered pivot. A null image leaves
                // the current sprite in place.
                m_userFBSprite.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        private void HandleHeartsSendToFriends(Facebook.Unity.IAppRequestResult result) {
            LogIt.Log("Heart sent. error = (" + result.Error + ")");
        }
    }

}
