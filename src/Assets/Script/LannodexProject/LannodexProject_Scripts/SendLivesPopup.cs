/*
 * Shows a popup that lists the friends who can currently be sent a life, lets the player tick them
 * one by one or all at once, and sends hearts to the ticked ones. On each intro it rebuilds the
 * item list from FbService friends. Each item's toggle event updates a list of selected IDs, and
 * that list drives the send button and its two graphics. Sending closes the popup from the send
 * callback, and the outro removes the listeners and the spawned items.
 */
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SendLivesPopup : ClosePopup
    {
        [SerializeField]
        private Transform m_sendLivesParent = null;
        [SerializeField]
        private SendLivesItem m_sendLivesItemPrefab = null;
        [SerializeField]
        private GridLayoutGroup m_sendLivesGrid = null;
        [SerializeField]
        private Transform m_noFriendsParent = null;
        [SerializeField]
        private Toggle m_selectAllToggle = null;
        [SerializeField]
        private Button m_sendLivesButton = null;

        [SerializeField]
        private GameObject m_sendLivesGraphic_enabled = null;
        [SerializeField]
        private GameObject m_sendLivesGraphic_disabled = null;

        [SerializeField]
        private AudioClip m_sendSfx = null;
        /// <summary>
        /// Items instantiated during the current intro. OnOutroEnd destroys them, and the next
        /// intro replaces this list with a new one.
        /// </summary>
        private List<SendLivesItem> createdItems = null;
        private List<string> m_facebookIds;

        /// <summary>
        /// Facebook IDs currently ticked, in tick order. This list is what gets sent, and it
        /// decides whether the send button is enabled.
        /// </summary>
        private List<string> m_sendHeartsToFriendsList;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Both lists are recreated on every intro, so selections and items from an earlier
            // showing do not carry over.
            m_sendHeartsToFriendsList = new List<string>();
            createdItems = new List<SendLivesItem>();

            Dictionary<string, string> friends = FbService.instance.Friends;

            if (m_selectAllToggle)
            {
                // The reset happens before this intro attaches its listener below.
                m_selectAllToggle.isOn = false;
            }

            if (friends.Count > 0)
            {
                m_noFriendsParent.gameObject.SetActive(false);
                m_sendLivesButton.interactable = true;
                m_selectAllToggle.interactable = true;
                // The listener is added on each intro and removed in OnOutroEnd. Without that
                // removal, every showing would stack another copy of the handler.
                m_selectAllToggle.onValueChanged.AddListener(HandleSelectAllToggleEvent);
                foreach (KeyValuePair<string, string> friend in friends)
                {
                    // Friends who fail this check get no item, so the grid can be empty even
                    // though the no-friends panel stays hidden.
                    if (FbService.instance.CanSendLifeToFriend(friend.Key))
                    {
                        CreateSendLifeItem(friend.Key, friend.Value);
                    }
                }
            }
            else
            {
                m_noFriendsParent.gameObject.SetActive(true);
                m_selectAllToggle.interactable = false;
                m_sendLivesButton.interactable = false;
            }
        }

        protected override void OnOutroEnd()
        {
            if (m_selectAllToggle == null)
            {
                LogIt.Error(this, "null m_selectAllToggle on the SendLivesPopup");
            }
            else if (m_selectAllToggle.onValueChanged == null)
            {
                LogIt.Error(this, "Unexpected null onValueChanged");
            }
            else
            {
                m_selectAllToggle.onValueChanged.RemoveAllListeners();
            }

            if (createdItems == null)
            {
                LogIt.Error(this, "null createdItems");
            }
            else
            {
                for (int i = 0; i < createdItems.Count; i++)
                {
                    if (createdItems[i] != null && createdItems[i].gameObject != null)
                    {
                        // Only the item GameObjects are destroyed. The list itself is left as is
                        // and replaced at the next intro.
                        Destroy(createdItems[i].gameObject);
                    }
                }
            }
            base.OnOutroEnd();
        }

        public void HandleSendLivesButtonClick()
        {
            if (m_sendHeartsToFriendsList == null)
            {
                LogIt.Error(this, "null m_sendHeartsToFriendsList");
                return;
            }
            // With no friend selected, the click does nothing.
            if (m_sendHeartsToFriendsList.Count > 0)
            {
                if (AudioManager.instance == null)
                {
                    LogIt.Error(this, "null AudioManager");
                }
                else
                {
                    AudioManager.instance.PlaySoundEffect(m_sendSfx);
                }
                if (FbService.instance == null)
                {
                    LogIt.Error(this, "null FbService");
                }
                else
                {
                    // The callback closes the popup when the request completes. The notifications
                    // below are sent right after this call, without waiting for that callback.
                    FbService.instance.SendHeartsToListOfFriends(m_sendHeartsToFriendsList, HandleHeartsSendToFriends);
                }

                if (TransactionalManager.instance == null)
                {
                    LogIt.Error(this, "null TransactionalManager");
                }
                else
                {
                    TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent,
                                                                        m_sendHeartsToFriendsList);
                }
            }
        }

        private void CreateSendLifeItem(string fbId, string fbName)
        {
            // Parenting the item to the grid's transform lets the GridLayoutGroup lay it out.
            // Scale and local position are reset afterward so the prefab's own values do not carry
            // over.
            SendLivesItem item = Instantiate<SendLivesItem>(m_sendLivesItemPrefab, m_sendLivesGrid.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            // Each item reports its own tick changes back through HandleToggleEvent, together with
            // its Facebook ID.
            item.ToggleEvent += HandleToggleEvent;
            item.UpdatePlayerInfo(fbId, fbName);
            createdItems.Add(item);
        }

        private void HandleToggleEvent(bool isActive, string fbId)
        {
            if (isActive)
            {
                m_sendHeartsToFriendsList.Add(fbId);
            }
            else
            {
                // List.Remove drops only the first matching ID and does nothing if the ID is
                // absent.
                m_sendHeartsToFriendsList.Remove(fbId);
            }
            ToggleSendButtonState();
        }

        /// <summary>
        /// ActivateItem or DisableItem is called on every created item. The selected-ID list
        /// changes here only if those calls raise the items' toggle events.
        /// </summary>
        private void HandleSelectAllToggleEvent(bool isActive)
        {
            if (isActive)
            {
                for (int i = 0; i < createdItems.Count; i++)
                {
                    createdItems[i].ActivateItem();
                }
            }
            else
            {
                for (int i = 0; i < createdItems.Count; i++)
                {
                    createdItems[i].DisableItem();
                }
            }
            ToggleSendButtonState();
        }

        private void ToggleSendButtonState()
        {
            // Example: ticking two friends gives Count 2, which enables the button and shows the
            // enabled graphic. Unticking both drops Count to 0 and flips both back.
            if (m_sendHeartsToFriendsList.Count > 0)
            {
                if (m_sendLivesButton)
                {
                    m_sendLivesButton.interactable = true;
                }
                if (m_sendLivesGraphic_enabled)
                {
                    m_sendLivesGraphic_enabled.SetActive(true);
                }
                if (m_sendLivesGraphic_disabled)
                {
                    m_sendLivesGraphic_disabled.SetActive(false);
                }
            }
            else
            {
                if (m_sendLivesButton)
                {
                    m_sendLivesButton.interactable = false;
                }
                if (m_sendLivesGraphic_enabled)
                {
                    m_sendLivesGraphic_enabled.SetActive(false);
                }
                if (m_sendLivesGraphic_disabled)
                {
                    m_sendLivesGraphic_disabled.SetActive(true);
                }
            }
        }

        private void HandleHeartsSendToFriends(IAppRequestResult result)
        {
            // The result object is not inspected, so the popup closes whether or not the request
            // succeeded.
            DispatchCloseEvent();
        }
    }
}
