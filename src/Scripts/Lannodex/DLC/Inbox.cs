/*
 * Keeps a local inbox of heart and heart-request messages built from Facebook app requests, keyed
 * by request id. FetchMessages asks the service for requests only when logged in, and
 * HandleReceivedAppRequests parses the graph result. Entries are dropped when they are malformed,
 * when their sender has a future time in recentHeartsRecieved, or when their id is already stored.
 * When a callback is given, it runs on each path: not logged in, a missing or wrong-typed data
 * field, or after parsing. Read state is saved in PlayerPrefs under the prefix plus the message
 * id. Parsing restores that state, MarkMessageAsRead writes it, and DeleteMessage removes the
 * message locally and through the service.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class Inbox
    {
        /// <summary>
        /// For example, id "123" is stored under "Inbox_isRead_123".
        /// </summary>
        private const string isReadKey = "Inbox_isRead_";
        private FbService m_facebookService;
        /// <summary>
        /// Fetching only adds entries. Nothing is removed except through DeleteMessage.
        /// </summary>
        private Dictionary<string, InboxMessage> m_messages;

        public Inbox(FbService facebookService)
        {
            m_facebookService = facebookService;
            m_messages = new Dictionary<string, InboxMessage>();
        }

        public enum MessageType
        {
            heart,
            heartRequest
        }

        /// <summary>
        /// Describes the metadata for a facebook app invite.
        /// </summary>
        public class InboxMessage
        {
            public string id { get; set; }
            public MessageType messageType { get; set; }
            public string senderId { get; set; }
            public string senderName { get; set; }
            public bool isRead { get; set; }
        }

        public int messageCount
        {
            get { return m_messages.Count; }
        }

        public void FetchMessages(Action callback = null)
        {
            if (m_facebookService.IsLoggedIn)
            {
                m_facebookService.GetAppRequests(result => HandleReceivedAppRequests(result, callback));
            }
            else if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Returns the dictionary's live Values view. Changing the inbox while enumerating it
        /// throws.
        /// </summary>
        public IEnumerable<InboxMessage> GetMessages()
        {
            return m_messages.Values;
        }

        /// <summary>
        /// Runs lazily, so filtering happens on each enumeration against the current contents.
        /// </summary>
        public IEnumerable<InboxMessage> GetMessagesByType(MessageType messageType)
        {
            var messages = m_messages.Values;
            foreach (var message in messages)
            {
                if (message.messageType == messageType)
                    yield return message;
            }
        }

        public IEnumerable<InboxMessage> GetUnreadMessages()
        {
            var messages = m_messages.Values;
            foreach (var message in messages)
            {
                if (!message.isRead)
                    yield return message;
            }
        }

        /// <summary>
        /// An unknown id does nothing. A known one is marked read in memory and saved as 1.
        /// </summary>
        public void MarkMessageAsRead(string id)
        {
            InboxMessage message;
            if (m_messages.TryGetValue(id, out message))
            {
                message.isRead = true;

                string key = string.Format("{0}{1}", isReadKey, id);
                PlayerPrefs.SetInt(key, 1);
            }
        }

        /// <summary>
        /// The service delete runs only for ids held locally.
        /// </summary>
        public void DeleteMessage(string id)
        {
            if (m_messages.ContainsKey(id))
            {
                m_messages.Remove(id);
                m_facebookService.DeleteMessageId(id);
            }
        }

        #region private methods

        /// <summary>
        /// Handles the received app requests.
        /// </summary>
        /// <param name="result">Result data passed from Facebook.</param>
        private void HandleReceivedAppRequests(IGraphResult result, Action callback)
        {
            object resultsObject = null;
            if (!result.ResultDictionary.TryGetValue("data", out resultsObject))
            {
                // no requests
                if (callback != null)
                    callback();
                return;
            }

            List<object> results = resultsObject as List<object>;
            if (results == null)
            {
                // invalid type
                if (callback != null)
                    callback();
                return;
            }

            for (int index = 0; index < results.Count; ++index)
            {
                // Entries that are not dictionaries, or that lack a dictionary "from", are skipped
                // rather than failing the whole batch.
                Dictionary<string, object> req = results[index] as Dictionary<string, object>;
                if (req == null) continue;

                object fromDictObj = null;
                if (!req.TryGetValue("from", out fromDictObj))
                    continue;

                Dictionary<string, object> fromDict = fromDictObj as Dictionary<string, object>;
                if (fromDict == null) continue;

                // make sure everything exists
                if (!fromDict.ContainsKey("name") ||
                    !fromDict.ContainsKey("id") ||
                    !req.ContainsKey("id") ||
                    !req.ContainsKey("message"))
                    continue;

                string messageTypeString;
                // Each request's "data" field carries the type string, such as "SentLife".
                if (!Facebook.Unity.Utilities.TryGetValue(req, "data", out messageTypeString))
                    continue;

                MessageType messageType;
                if (!TryParseMessageType(messageTypeString, out messageType))
                    continue;

                InboxMessage invite = new InboxMessage();
                invite.id = req["id"] as string;
                invite.senderName = fromDict["name"] as string;
                invite.senderId = fromDict["id"] as string;
                invite.messageType = messageType;

                string key = string.Format("{0}{1}", isReadKey, invite.id);
                // A missing key returns the default 0, so any value other than 1 counts as unread.
                invite.isRead = PlayerPrefs.GetInt(key, 0) == 1;

                // The as string casts give null for values that are not strings, so this also
                // rejects fields that exist but have the wrong type.
                if (string.IsNullOrEmpty(invite.id) ||
                    string.IsNullOrEmpty(invite.senderName) ||
                    string.IsNullOrEmpty(invite.senderId))
                    continue;
                // A request is hidden while its sender's recorded time is still in the future.
                if (LannodexSaveService.Instance.playerData.recentHeartsRecieved.ContainsKey(invite.senderId) &&
                    LannodexSaveService.Instance.playerData.recentHeartsRecieved[invite.senderId] > DateTimeOffset.Now)
                {
                    continue;
                }
                // A repeated id keeps the first stored entry and its read state.
                if (!m_messages.ContainsKey(invite.id))
                {
                    m_messages.Add(invite.id, invite);
                }
            }

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Matches are exact and case-sensitive. Unknown strings return false, and the out value is
        /// set to heart only because an out parameter must be set.
        /// </summary>
        private bool TryParseMessageType(string messageTypeString, out MessageType messageType)
        {
            if (messageTypeString == "SentLife")
            {
                messageType = MessageType.heart;
                return true;
            }
            else if (messageTypeString == "RequestLife")
            {
                messageType = MessageType.heartRequest;
                return true;
            }

            messageType = MessageType.heart;
            return false;
        }

        #endregion  // private methods
    }
}
