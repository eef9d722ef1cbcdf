/*
 * Builds a Facebook-friends leaderboard ranked by highest completed level. Init stores the
 * database, clears old rows and, when the user is logged in and friends were fetched, requests one
 * record per friend plus one for the current user. Each record that comes back goes through
 * HandlePlayerLoadedById. That method adds the score to a map, re-sorts every score loaded so far
 * and assigns ranks from 1. It then creates or re-ranks a row per Facebook id and restores the
 * sorted order among the row objects. Row clicks are forwarded through an event meant for a single
 * subscriber, and a Facebook button click is raised as its own event.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class LannodexLeaderboardPopup : ClosePopup
    {
        /// <summary>
        /// A second subscriber is logged as an error but still combined, so both handlers would
        /// receive the row data.
        /// </summary>
        public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent
        {
            add
            {
                if (m_openSecondLeaderBoardPopupEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to OpenSecondLeaderBoardPopupEvent");
                }
                m_openSecondLeaderBoardPopupEvent += value;
            }

            remove
            {
                m_openSecondLeaderBoardPopupEvent -= value;
            }
        }

        private event Action<LeaderboardUserInfoData> m_openSecondLeaderBoardPopupEvent;

        /// <summary>
        /// Warns if a row-click subscriber is still attached, then clears it before the base class
        /// clears its own listeners.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_openSecondLeaderBoardPopupEvent != null)
            {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }
            m_openSecondLeaderBoardPopupEvent = null;
            base.ClearListeners();
        }

        public event Action FacebookButtonClicked;


        [SerializeField]
        private Button m_facebookButton;
        [SerializeField]
        private LeaderboardItem m_leaderboardPlayer;
        [SerializeField]
        private Transform m_leaderboardItemParent;
        [SerializeField]
        private Transform m_leaderboardNoFriends;
        [SerializeField]
        private Transform m_leaderboardPlayerInfoArea;
        [SerializeField]
        private LeaderboardItem m_leaderboardItem;
        [SerializeField]
        private Text m_messageText;

        /// <summary>
        /// Highest completed level index for each Facebook id loaded since the last Reset; the
        /// whole ranking is rebuilt from this map on every load.
        /// </summary>
        private Dictionary<string, int> m_friendsWithScoresDict = new Dictionary<string, int>();
        /// <summary>
        /// Rows keyed by Facebook id, so a later load only re-ranks an existing row instead of
        /// creating a second one.
        /// </summary>
        private Dictionary<string, LeaderboardItem> _mLeaderboardItems = new Dictionary<string, LeaderboardItem>();
        private LannodexDynamoDB m_dynamoDB;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_facebookButton)
            {
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClicked);
            }
        }

        private void HandleFacebookButtonClicked()
        {
            if (FacebookButtonClicked != null)
            {
                FacebookButtonClicked();
            }
        }

        public void Init(LannodexDynamoDB dynamoDb)
        {
            m_dynamoDB = dynamoDb;
            // The counter is only reported in the log line written on each load.
            playersLoaded = 0;
            InitializeLeaderboard();
        }

        /// <summary>
        /// Removes every row and score but leaves playersLoaded and the pinned player row
        /// untouched.
        /// </summary>
        public void Reset()
        {
            DestroyAllLeaderboardItems();
            m_friendsWithScoresDict.Clear();
        }

        private void DestroyAllLeaderboardItems()
        {
            // Works on a copy of the values; the map itself is emptied only after every row's
            // GameObject has been destroyed.
            List<LeaderboardItem> itemsToDestroy = new List<LeaderboardItem>(_mLeaderboardItems.Values);
            if (itemsToDestroy.Count > 0)
            {
                for (int i = itemsToDestroy.Count - 1; i >= 0; i--)
                {
                    Destroy(itemsToDestroy[i].gameObject);
                    itemsToDestroy.RemoveAt(i);
                }
            }

            itemsToDestroy.Clear();
            _mLeaderboardItems.Clear();
        }

        private void InitializeLeaderboard()
        {
            // Clears the previous rows and scores first, because Dictionary.Add in the load
            // handler throws if an id is already in the map.
            Reset();
            if (FbService.instance.IsLoggedIn)
            {
                m_leaderboardNoFriends.gameObject.SetActive(false);
                m_leaderboardPlayerInfoArea.gameObject.SetActive(true);

                if (FbService.instance.DidGetFriendsRun)
                {
                    //Load all friends
                    foreach (KeyValuePair<string, string> friend in FbService.instance.Friends)
                    {
                        // Ranks are recomputed on each response, so the final order does not
                        // depend on which record arrives first.
                        m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, friend.Key, true, false);
                    }

                    // With zero friends the message is shown, but the current user's record is
                    // still requested, so the board lists just that player.
                    if (FbService.instance.Friends.Count == 0)
                    {
                        m_messageText.text = Frameworks.Localization.Localization.GetText("No_Friends_Leaderboard", null);
                    }

                    //Handle current player
                    m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, FbService.instance.UserID, true, false);
                }
                else
                {
                    m_messageText.text = Frameworks.Localization.Localization.GetText("No_Friends_Leaderboard", null);
                    LogIt.Error(this, "DidGetFriends is false");
                }
            }
            else
            {
                //ask player to connect to facebook
                m_messageText.text = Frameworks.Localization.Localization.GetText("Connect to Facebook!", null);
                m_leaderboardNoFriends.gameObject.SetActive(true);
                m_leaderboardPlayerInfoArea.gameObject.SetActive(false);
            }
        }
        #region FB_REGIONS
        private void HandlePlayerLoadedById(bool success, bool notFound, bool isCorrupted, LannodexPlayerData playerData)
        {
            try
            {
                // A null record is dropped before it is counted or ranked.
                if (playerData == null)
                {
                    LogIt.Error(this, "Received null playerData");
                    return;
                }
                playersLoaded++;
                //Handle current player
                if (FbService.instance.UserID == playerData.facebookId)
                {
                    m_leaderboardPlayer.Init(playerData.facebookId, playerData.highestLevelCompletedIndex, 1, playerData, true, playerData.challengeCrownsAcquired);
                }
                //Leaderboard entries list
                m_friendsWithScoresDict.Add(playerData.facebookId, playerData.highestLevelCompletedIndex);

                LogIt.Log("players : " + playersLoaded + " FBPlayers" + FbService.instance.Friends.Count);

                //Populate leaderboard entries
                var dictionaryEntryAdapters = from pair in m_friendsWithScoresDict
                                              orderby pair.Value descending select pair;

                // Ranks are consecutive from 1 with no sharing, so equal levels still get
                // different ranks.
                int count = 1;
                foreach (var item in dictionaryEntryAdapters)
                {
                    if (FbService.instance.UserID == item.Key)
                    {
                        m_leaderboardPlayer.UpdateRank(count);
                    }
                    else if (m_leaderboardPlayer.PlayerRank == count)
                    {
                        LogIt.Warn("LannodexLeaderboardPopup : Friend " + item.Key + " has same rank as player.");
                    }
                    // All ids added on earlier calls already have rows, so a new row here is
                    // normally the record just loaded. Existing rows only get a new rank and keep
                    // the level they were created with.
                    CreateOrUpdateLeaderboardItem(item.Key, item.Value, count, playerData, item.Key == FbService.instance.UserID);
                    count++;
                }

                ReorderLeaderboardItems();
            }
            catch (Exception e)
            {
                LogIt.Error(this, "HandlePlayerloadedById received " + e + ": " + e.Message);
            }
        }

        private void CreateOrUpdateLeaderboardItem(string fbId, int playerLevel, int playerRank, LannodexPlayerData playerData, bool isActivePlayer)
        {
            if (string.IsNullOrEmpty(fbId))
            {
                LogIt.Error(this, "Cannot create LeaderboardItem for a null or empty fbId");
                return;
            }
            LeaderboardItem item = null;
            if (_mLeaderboardItems.TryGetValue(fbId, out item))
            {
                item.UpdateRank(playerRank);
            }
            else
            {
                // Each row is created under the list parent with its scale reset to one, and it
                // subscribes to the row-click forwarder once, at creation.
                item = Instantiate(m_leaderboardItem, m_leaderboardItemParent);
                item.OpenSecondLeaderBoardPopupEvent += HandleOpenSecondLeaderBoardPopupEvent;
                item.transform.localScale = Vector3.one;
                item.Init(fbId, playerLevel, playerRank, playerData, isActivePlayer, playerData.challengeCrownsAcquired);
                _mLeaderboardItems.Add(fbId, item);
            }
        }

        private void ReorderLeaderboardItems()
        {
            List<LeaderboardItem> items = new List<LeaderboardItem>(_mLeaderboardItems.Values);
            // Uses LeaderboardItem's own default comparison, then sets each row's sibling index to
            // its sorted position so the layout shows that order.
            items.Sort();
            for (int i = items.Count - 1; i >= 0; i--)
            {
                items[i].transform.SetSiblingIndex(i);
            }
        }
        #endregion FB_REGIONS
        /// <summary>
        /// Passes a row click on to the single popup-level subscriber, or logs an error and stops
        /// if there is none.
        /// </summary>
        private void HandleOpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData data)
        {
            if (m_openSecondLeaderBoardPopupEvent == null)
            {
                LogIt.Error(this, "Opening second leaderboard but no one is listening");
                return;
            }
            m_openSecondLeaderBoardPopupEvent(data);
        }

        /// <summary>
        /// Counts the non-null records received since the last Init.
        /// </summary>
        int playersLoaded;
    }

}
