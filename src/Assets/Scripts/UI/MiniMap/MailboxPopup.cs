/*
 * Shows the player's inbox of heart messages when the FbService reports a login, and a connect
 * prompt otherwise. Init must supply the Inbox and incentive flag before the intro, because
 * OnIntroStart reads them to choose which panels to show. For each message, CreateMailItems builds
 * one MailItem under the grid and subscribes to its click events. MailboxPopup re-raises those
 * clicks through its own events, so the owning code decides what accepting or sending does.
 * RemoveMailItem and OnOutroEnd unsubscribe and destroy the items that m_mailItems tracks.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace QuameVio.Lannodex
{
    public class MailboxPopup : ClosePopup
    {
        [SerializeField]
        Button m_sendButton;
        [SerializeField]
        Transform m_noMessagesParent;
        [SerializeField]
        Transform m_messagesParent;
        [SerializeField]
        Transform m_connectedToFacebookParent;
        [SerializeField]
        Transform m_notConnectedToFacebookParent;
        [SerializeField]
        Transform m_hasConnectedToFacebookBeforeParent;
        [SerializeField]
        Transform m_hasNotConnectedToFacebookBeforeParent;

        [SerializeField]
        MailItem m_mailItemPrefab;
        [SerializeField]
        GridLayoutGroup m_mailGrid;

        [SerializeField]
        AudioClip m_heartSFX;
        
        [SerializeField]
        Button m_facebookButton;

        /// <summary>
        /// Assigned only by Init. OnIntroStart reads messageCount from it when logged in, so
        /// calling Init after the intro starts would leave it null there.
        /// </summary>
        Inbox m_inbox;
        /// <summary>
        /// Decides which of the two not-connected sub-panels is active.
        /// </summary>
        bool m_earnedFacebookIncent;

        /// <summary>
        /// Holds the count of heart items from the most recent CreateMailItems. It is reset to zero
        /// on each build, and RemoveMailItem does not lower it.
        /// </summary>
        public static int HeartsInMailbox;
        
        public event Action SendLivesClicked;
        
        public event Action FacebookClickEvent;

        //event for clicking on a mail item with heart request
        public event Action<MailItem> MailItemSendClickEvent;

        //event for clicking on a mail item with heart gift
        public event Action<MailItem> MailItemAcceptClickEvent;

        /// <summary>
        /// Created in Awake so that RemoveMailItem and ClearAllMessages always have a list, even
        /// before any items are built.
        /// </summary>
        List<MailItem> m_mailItems;

        void Awake()
        {
            m_mailItems = new List<MailItem>();
        }

        /// <summary>
        /// Listeners are added on enable and removed in OnDisable, so re-enabling the popup never
        /// stacks duplicate handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
            m_sendButton.onClick.AddListener(OnSendClicked);
        }

        protected override void OnDisable()
        {
            // The Unity object check is false for a destroyed button, which avoids touching
            // buttons already torn down with the scene.
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            }

            if (m_sendButton)
            {
                m_sendButton.onClick.RemoveListener(OnSendClicked);
            }
            base.OnDisable();
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // The send button is tied directly to the login state, so it is hidden whenever the
            // not-connected branch runs.
            m_sendButton.gameObject.SetActive(FbService.instance.IsLoggedIn);
            if (FbService.instance.IsLoggedIn)
            {
                m_notConnectedToFacebookParent.gameObject.SetActive(false);
                m_connectedToFacebookParent.gameObject.SetActive(true);
                m_facebookButton.gameObject.SetActive(false);

                // The count is taken from the Inbox, not from m_mailItems, because no items exist
                // yet at this point.
                if (m_inbox.messageCount > 0)
                {
                    DisplayMessages();
                }
                else
                {
                    DisplayNoMessages();
                }
            }
            else
            {
                m_notConnectedToFacebookParent.gameObject.SetActive(true);
                m_connectedToFacebookParent.gameObject.SetActive(false);
                m_facebookButton.gameObject.SetActive(true);

                // Only one of the two not-connected sub-panels is active, chosen by the flag given
                // to Init.
                if (m_earnedFacebookIncent)
                {
                    m_hasConnectedToFacebookBeforeParent.gameObject.SetActive(true);
                    m_hasNotConnectedToFacebookBeforeParent.gameObject.SetActive(false);
                }
                else
                {
                    m_hasConnectedToFacebookBeforeParent.gameObject.SetActive(false);
                    m_hasNotConnectedToFacebookBeforeParent.gameObject.SetActive(true);
                }
            }
        }

        protected override void OnOutroEnd()
        {
            // CreateMailItems appends to the grid, so without this clear, reopening the popup
            // would show every item twice.
            ClearAllMessages();
            base.OnOutroEnd();
        }

        public void Init(Inbox inbox, bool earnedFacebookIncent)
        {
            m_inbox = inbox;
            m_earnedFacebookIncent = earnedFacebookIncent;
        }

        void DisplayMessages()
        {
            m_noMessagesParent.gameObject.SetActive(false);
            m_messagesParent.gameObject.SetActive(true);
            CreateMailItems();
        }
        
        void CreateMailItems()
        {
            // Only heart messages are deduplicated by sender; other types always get an item. For
            // example, two hearts and one request from sender A produce two items, and
            // HeartsInMailbox ends at 1.
            List<string> m_heartGiftfriendIds = new List<string>();
            HeartsInMailbox = 0;
            
            var inbox = m_inbox.GetMessages();
            foreach (var message in inbox)
            {
                if (m_heartGiftfriendIds.Contains(message.senderId) && message.messageType == Inbox.MessageType.heart)
                {
                    continue;
                }

                // Passing false keeps the prefab's local layout, so the grid can position the new
                // item itself.
                var mailItem = Instantiate(m_mailItemPrefab, m_mailGrid.transform, false);
                // These subscriptions are undone in RemoveMailItem or ClearAllMessages before the
                // item is destroyed.
                mailItem.AcceptClickEvent += HandleMailAcceptClicked;
                mailItem.SendClickEvent += HandleMailSendClicked;
                m_mailItems.Add(mailItem);
                mailItem.mailId = message.id;
                mailItem.friendUserId = message.senderId;
                mailItem.mailMessageType = message.messageType;
                mailItem.friendName = message.senderName;
                mailItem.isRead = message.isRead;

                if (mailItem.mailMessageType == Inbox.MessageType.heart)
                {
                    m_heartGiftfriendIds.Add(message.senderId);
                    HeartsInMailbox++;
                }
            }
        }

        void HandleMailAcceptClicked(MailItem mailItem)
        {
            // The sound plays even when nothing is subscribed to MailItemAcceptClickEvent.
            AudioManager.instance.PlaySoundEffect(m_heartSFX);
            if (MailItemAcceptClickEvent != null)
            {
                MailItemAcceptClickEvent(mailItem);
            }
        }

        void HandleMailSendClicked(MailItem mailItem)
        {
            if (MailItemSendClickEvent != null)
            {
                MailItemSendClickEvent(mailItem);
            }
        }

        void OnFacebookButtonClicked()
        {
            if (FacebookClickEvent != null)
            {
                FacebookClickEvent();
            }
        }

        void OnSendClicked()
        {
            if (SendLivesClicked != null)
            {
                SendLivesClicked();
            }
        }

        public void RemoveMailItem(MailItem mailItem)
        {
            // Expected to receive an item this popup created, typically from one of its click
            // events. The item is destroyed even if the list did not contain it.
            m_mailItems.Remove(mailItem);
            mailItem.AcceptClickEvent -= HandleMailAcceptClicked;
            mailItem.SendClickEvent -= HandleMailSendClicked;
            Destroy(mailItem.gameObject);

            // Removing the last item switches to the empty panel without closing the popup.
            if (m_mailItems.Count == 0)
            {
                DisplayNoMessages();
            }
        }

        void ClearAllMessages()
        {
            // The list is only cleared after the loop, which avoids modifying it during
            // enumeration.
            foreach (var mailItem in m_mailItems)
            {
                mailItem.AcceptClickEvent -= HandleMailAcceptClicked;
                mailItem.SendClickEvent -= HandleMailSendClicked;
                Destroy(mailItem.gameObject);
            }
            m_mailItems.Clear();
        }

        void DisplayNoMessages()
        {
            m_noMessagesParent.gameObject.SetActive(true);
            m_messagesParent.gameObject.SetActive(false);
        }
    }
}
