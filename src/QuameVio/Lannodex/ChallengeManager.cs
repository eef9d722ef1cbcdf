/*
 * Runs a timed challenge mode for players who have reached the final playable level. A
 * ChallengeManager object is created automatically at load, and its Start asks the priority
 * download manager for the challenge JSON. The download callback loads the challenge database,
 * parses each challenge's start and end strings, then picks the first challenge whose window
 * contains the current server time and stores it in the static ActiveChallengeData.challengeData.
 * ActiveChallengeData counts a player's progress from gameplay hooks, and SaveChallengeProgress
 * writes it to the save service's player data and to DynamoDB with a leaderboard name. Rank, crown
 * and reward checks then compare server time with the parsed window, so server time must be
 * fetched before any challenge can count as running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
namespace QuameVio.Lannodex
{
    /// <summary>
    /// Holds one player's progress on a challenge. The static fields are shared by every instance,
    /// so assigning challengeData changes the definition that every instance's counting methods
    /// check against.
    /// </summary>
    public class ActiveChallengeData
    {
        public string challengeId;
        public int progress { get; set; }
        public bool rewardCollected { get; set; }

        /// <summary>
        /// Definition of the selected challenge, assigned by
        /// ChallengeManager.GetCurrentChallengeState and CheckWhichChallengeIsActive. BubblePopped,
        /// SuperActivated and WinLevel read its fields directly, so it must be set before any of
        /// them runs.
        /// </summary>
        public static ChallengeModeData challengeData;

        /// <summary>
        /// Filled from the asynchronous rank request in CheckWhichChallengeIsActive, and only when
        /// that request succeeds; until then it keeps its previous value, which starts at 0.
        /// </summary>
        public static int playerRank;

        // Rows of the leaderboard's top list (the server's getchallengetopnplayers answers at most this many).
        public const int maxNumberOfItemsRequestedByClient = 100;

        //get the challenge time remaining
        public static TimeSpan? timeRemaining
        {
            // Returns null until a challenge is selected and server time is fetched. Otherwise it
            // returns end minus now, which becomes negative once the challenge has ended.
            get
            {
                if (challengeData != null && ServerTime.isServerTimeFetched)
                {
                    return challengeData.parsedEndTime - ServerTime.GetCurrentServerDateTime();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies only the id and the progress, so rewardCollected on the copy stays false.
        /// </summary>
        public ActiveChallengeData(ActiveChallengeData original)
        {
            this.challengeId = original.challengeId;
            this.progress    = original.progress;
        }

        public ActiveChallengeData(string tempChallengeId, int tempProgress, bool tempRewardCollected)
        {
            this.challengeId    = tempChallengeId;
            this.progress       = tempProgress;
            this.rewardCollected = tempRewardCollected;
        }

        /// <summary>
        /// Hours include whole days, so 1 day, 2 h, 3 min and 4 s formats as "26:03:04". An unknown
        /// time, or one that has run out, shows "00:00:00".
        /// </summary>
        public string TimeRemainingText()
        {
            string s = string.Empty;
            if (timeRemaining.HasValue && timeRemaining.Value.TotalSeconds > 0)
            {
                s = String.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Value.Hours + timeRemaining.Value.Days * 24, timeRemaining.Value.Minutes, timeRemaining.Value.Seconds);
            }
            else
            {
                s = "00:00:00";
            }
            return s;
        }

        /// <summary>
        /// Counts only for PopColoredBubbles missions and only for bubbles of type
        /// ColoredBubbleBase.
        /// </summary>
        public void BubblePopped(IBubble bubble)
        {
            if (challengeData.missionType != PapaMissionType.PopColoredBubbles)
                return;

            ColoredBubbleBase coloredBubble = bubble as ColoredBubbleBase;
            if (coloredBubble == null)
                return;

            // An empty colour list means a bubble of any colour counts once.
            if(challengeData.color.Count == 0)
            {
                this.progress++;
                return;
            }
            // Adds one for each listed colour that matches the bubble's mask, so a bubble matching
            // two entries adds two.
            for (int i=0;i< challengeData.color.Count;i++)
            {
                if (challengeData.color[i].IsColor(coloredBubble.bubbleColorMask))
                {
                    this.progress++;
                }
            }
        }

        /// <summary>
        /// Counts only for UseSuper missions. An empty superType list accepts any super. Otherwise
        /// each entry that equals the name exactly (an ordinal, case-sensitive string compare) adds
        /// one.
        /// </summary>
        public void SuperActivated(string super)
        {
            if (challengeData.missionType != PapaMissionType.UseSuper)
                return;

            Debug.Log("Care about Super");
            if (challengeData.superType.Count == 0)
            {
                Debug.Log("Any Super Active");
                this.progress++;
                return;
            }
            for (int i = 0; i < challengeData.superType.Count; i++)
            {
                Debug.Log("Looking for '"+ challengeData.superType[i]+"' found '"+ super+"'");
                if(challengeData.superType[i] == super)
                {
                    this.progress++;
                }
            }
        }

        /// <summary>
        /// Counts only for WinLevels missions. It filters on the same superType list as
        /// SuperActivated: an empty list counts every win, and each entry equal to the passed
        /// string adds one.
        /// </summary>
        public void WinLevel(string super)
        {
            if (challengeData.missionType != PapaMissionType.WinLevels)
                return;

            Debug.Log("Care about Win");
            if (challengeData.superType.Count == 0)
            {
                Debug.Log("Any Win");
                this.progress++;
                return;
            }
            for (int i = 0; i < challengeData.superType.Count; i++)
            {
                Debug.Log("Looking for '" + challengeData.superType[i] + "' found '" + super + "'");
                if (challengeData.superType[i] == super)
                {
                    this.progress++;
                }
            }
        }

        /// <summary>
        /// Also includes the static timeRemaining and playerRank, so every instance shows the same
        /// values for those two.
        /// </summary>
        public override string ToString()
        {
            string dump = string.Empty;
            dump += "challengeId '" + challengeId + "'";
            dump += ", timeRemaining '" + timeRemaining + "'";
            dump += ", progress '" + progress + "'";
            dump += ", playerRank '" + playerRank + "'";
            return dump;
        }
    }

    /// <summary>
    /// A single instance is created by CreateInstance. Most members are static, but
    /// CheckWhichChallengeIsActive reaches IsChallengeInProgress and SetNewChallengeData through
    /// m_instance.
    /// </summary>
    public class ChallengeManager : MonoBehaviour
    {

        /// <summary>
        /// Assigned in CreateInstance. CheckWhichChallengeIsActive dereferences it, so that method
        /// depends on this load-time hook having run first.
        /// </summary>
        private static ChallengeManager     m_instance;
        private static LannodexDynamoDB       m_dynamoDB;
        private static LannodexSaveService    SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        /// <summary>
        /// Looked up once with FindObjectOfType and then cached. If no such object exists yet, it
        /// returns null and searches again on the next access.
        /// </summary>
        private static LannodexDynamoDB DynamoDB
        {
            get
            {
                if (m_dynamoDB == null)
                {
                    m_dynamoDB = FindObjectOfType<LannodexDynamoDB>();
                }

                return m_dynamoDB;
            }
        }

        /// <summary>
        /// Null until a download succeeds and HandleDownloadCallback creates it. Until then
        /// GetChallengeModeData returns null, and CheckWhichChallengeIsActive finds no challenges.
        /// </summary>
        private static ChallengeModeDatabase m_challengeModeDatabase;

        const string JSON_FILENAME = "ChallengeList.json";


        /// <summary>
        /// Returns null, with a warning, before the database is loaded.
        /// </summary>
        internal static ChallengeModeData GetChallengeModeData(string challengeId)
        {
            if( m_challengeModeDatabase == null)
            {
                LogIt.Warn("ChallengeManager", "Challenge mode database is not found.");
                return null;
            }
            return m_challengeModeDatabase.GetChallengeInfo(challengeId);
        }

        /// <summary>
        /// This function checks if challenge is generally running for the player.
        /// Server time is required to use this function.
        /// </summary>
        public static bool challengeIsInProgress
        {
            // Both bounds are exclusive, so at exactly the start or end time this is false. This
            // is the same test IsChallengeInProgress applies to the static challenge.
            get
            {
                bool result = (ServerTime.isServerTimeFetched && ActiveChallengeData.challengeData != null);
                if (result)
                {
                    DateTime now = ServerTime.GetCurrentServerDateTime();
                    result = now > ActiveChallengeData.challengeData.parsedStartTime && now < ActiveChallengeData.challengeData.parsedEndTime;
                }
                return result;
            }
        }

        /// <summary>
        /// Only requests the local path of the JSON file. Loading and challenge selection happen
        /// later, in HandleDownloadCallback.
        /// </summary>
        void Start ()
        {
            var priorityDownloadManager = PriorityDownloadManager.Instance;

            DownloadRequest downloadRequest = new DownloadRequest(JSON_FILENAME, HandleDownloadCallback);

            priorityDownloadManager.GetLocalPathAsync(downloadRequest);
        }

        /// <summary>
        /// On success with an existing file, it replaces the database with a new instance, fills it
        /// from JSON and runs SetupChallenges. Any exception during loading or setup is only
        /// logged, and the new database instance stays assigned.
        /// </summary>
        private void HandleDownloadCallback(CdnResult cdnResult)
        {
            if (cdnResult.Success)
            {
                if (!String.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
                {
                    try
                    {
                        m_challengeModeDatabase = ScriptableObject.CreateInstance<ChallengeModeDatabase>();
                       
                        // Loading from Json..
                        m_challengeModeDatabase.LoadFromJson(cdnResult.LocalPath);
                        SetupChallenges();
                    }
                    catch (Exception ex)
                    {
                        LogIt.Error("ChallengeManager", ex.Message);
                    }
                }
                else
                {
                    LogIt.Error("ChallengeManager", "The file does not exist on the path.");
                }
            }
            else
            {
                LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
            }
        }

        /// <summary>
        /// Turns each challenge's start and end strings into DateTimes, then selects the active
        /// challenge. CheckWhichChallengeIsActive runs even when the list is null or empty.
        /// </summary>
        private void SetupChallenges()
        {
            List<ChallengeModeData> challengeModeDatas = m_challengeModeDatabase != null ? m_challengeModeDatabase.GetChallenges() : null;
            if(challengeModeDatas != null && challengeModeDatas.Count > 0)
            {
                foreach(ChallengeModeData data in challengeModeDatas)
                {
                    DateTime tempCalendarTime;
                    // The exact month-day-year form with 24-hour time is tried first, then a
                    // general invariant-culture parse. If both fail, the parsed field keeps its
                    // earlier value, which is DateTime.MinValue by default, and a challenge whose
                    // end stays at MinValue can never be in progress.
                    if (DateTime.TryParseExact(data.startDateTime, "MM-dd-yyyy HH:mm:ss",
                                               CultureInfo.InvariantCulture, DateTimeStyles.None,
                                               out tempCalendarTime))
                    {
                        data.parsedStartTime = tempCalendarTime;
                    }
                    else if (DateTime.TryParse(data.startDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out tempCalendarTime))
                    {
                        data.parsedStartTime = tempCalendarTime;
                    }
                    else
                    {
                        LogIt.Error("ChallengeManager", "Unable to parse date time value from string: " + data.startDateTime + " for challenge id: " + data.ID);
                    }

                    if (DateTime.TryParseExact(data.endDateTime, "MM-dd-yyyy HH:mm:ss",
                                               CultureInfo.InvariantCulture, DateTimeStyles.None,
                                               out tempCalendarTime))
                    {
                        data.parsedEndTime = tempCalendarTime;
                    }
                    else if (DateTime.TryParse(data.endDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out tempCalendarTime))
                    {
                        data.parsedEndTime = tempCalendarTime;
                    }
                    else
                    {
                        LogIt.Error("ChallengeManager", "Unable to parse date time value from string:" + data.endDateTime + " for challenge id:" + data.ID);
                    }
                }
            }
            CheckWhichChallengeIsActive();
        }

        /// <summary>
        /// A null argument falls back to the static challengeData. The window test is exclusive at
        /// both ends and false until server time is fetched.
        /// </summary>
        public bool IsChallengeInProgress(ChallengeModeData data = null)
        {
            if(data == null)
            {
                data = ActiveChallengeData.challengeData;
            }
            bool result = (ServerTime.isServerTimeFetched && data != null);
            if (result)
            {
                DateTime now = ServerTime.GetCurrentServerDateTime();
                result = now > data.parsedStartTime && now < data.parsedEndTime;
            }
            return result;
        }

        /// <summary>
        /// currentChallengeData 
        /// returns currentChallengeData from player save data
        /// </summary>
        public static ActiveChallengeData GetCurrentChallengeState()
        {
            // Returns null when there is no save service, no saved challenge id, or the id is
            // missing from the database (which includes before the database loads).
            if (SaveService == null)
                return null;

            if( string.IsNullOrEmpty(SaveService.playerData.activeChallengeId))
            {
                return null;
            }
            ChallengeModeData tempData = GetChallengeModeData(SaveService.playerData.activeChallengeId);
            if(tempData != null)
            {
                // Side effect: the saved challenge becomes the shared definition used by every
                // ActiveChallengeData instance.
                ActiveChallengeData.challengeData = tempData;
            }
            else
            {
                Debug.Log("Challenge Mode " + SaveService.playerData.activeChallengeId + " not found.");
                return null;
            }
            return new ActiveChallengeData(SaveService.playerData.activeChallengeId, SaveService.playerData.challengeProgress, SaveService.playerData.challengeRewardCollected);
        }

        /// <summary>
        /// SetNewChallengeData
        /// use this to set a new challenge in PlayerData
        /// </summary>
        public void SetNewChallengeData(ChallengeModeData data)
        {
            // Starts the challenge from zero progress with the reward uncollected, and saves right
            // away.
            SaveService.playerData.activeChallengeId = data.ID;
            SaveService.playerData.challengeProgress = 0;
            SaveService.playerData.challengeRewardCollected = false;
            SaveService.Save(true);
        }

        /// <summary>
        /// CheckWhichChallengeIsActive
        /// refresh the ChallengeModeData we have with which ever one is active
        /// it's normal for this to fail if we don't have a valid time
        /// </summary>
        public static void CheckWhichChallengeIsActive()
        {
            // The error is suppressed in scenes whose name contains "leveleditor".
            if (SaveService == null)
            {
                string sceneName = SceneManager.GetActiveScene().name;
                if (string.IsNullOrEmpty(sceneName) || (!sceneName.ToLower().Contains("leveleditor")))
                {
                    LogIt.Error("Challenge Manager", "Save service not found");
                }
                return;
            }

            // Selection runs only when the next level index reaches the maximum level number. For
            // example, index 99 with a maximum of 100 passes. Other players skip to the rank
            // request with whatever challengeData is already set.
            if (SaveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
            {
                if (m_challengeModeDatabase == null)
                {
                    LogIt.Error("ChallengeManager", "m_challengeModeDatabase needs to be assigned.");
                }
                List<ChallengeModeData> challengeModeDatas = m_challengeModeDatabase != null ? m_challengeModeDatabase.GetChallenges() : null;
                if (challengeModeDatas != null && challengeModeDatas.Count > 0)
                {
                    // List order decides: the first challenge whose window is open is taken, and
                    // the break ignores any later overlapping one.
                    foreach (ChallengeModeData data in challengeModeDatas)
                    {
                        bool isChallengeInProgress = m_instance.IsChallengeInProgress(data);
                        if (isChallengeInProgress)
                        {
                            //if we are running new challenge
                            if (SaveService.playerData.activeChallengeId != data.ID)
                            {
                                if (!string.IsNullOrEmpty(SaveService.playerData.activeChallengeId))
                                {
                                    //if earlier challenge was complete
                                    if (SaveService.playerData.challengeRewardCollected)
                                    {
                                        //set data as new running challenge
                                        m_instance.SetNewChallengeData(data);
                                    }
                                }
                                else
                                {
                                    //set data as new running challenge
                                    m_instance.SetNewChallengeData(data);
                                }
                            }
                            LogIt.Mukul("Found challenge which is active :" + data.ToString());
                            ActiveChallengeData.challengeData = data;
                            break;
                        }
                    }
                }
                else
                {
                    LogIt.Garth("ChallengeManager", "Could not find challenges from the ChallengeModeDatabase. challenges == null ? " + (challengeModeDatas == null));
                }
            }
            // after we setup our challenge mode object we check the state of the player

            if (ActiveChallengeData.challengeData != null)
            {
                // Runs asynchronously. Only a successful answer updates playerRank and the saved
                // crown count, and that crown count is not saved here.
                DynamoDB.GetChallengeRankForPlayer(ActiveChallengeData.challengeData.ID, SaveService.playerData.playerId, (success, data) =>
                {
                    LogIt.Mukul("Getting rank for the player:" + SaveService.playerData.playerId);
                    if (success)
                    {
                        LogIt.Mukul("GetChallengeRankForPlayer data:" + data.ToString());
                        ActiveChallengeData.playerRank = data.playerRank;
                        SaveService.playerData.challengeCrownsAcquired = data.playerCrowns;
                    }
                });
            }
        }

        /// <summary>
        /// SaveChallengeProgress
        /// SaveActiveChallengeData
        /// update our save information for an active challenge
        /// </summary>
        public static void SaveChallengeProgress(ActiveChallengeData data)
        {
            // Stores the id and progress, but not the reward flag, then pushes the progress as the
            // player's score.
            SaveService.playerData.activeChallengeId = data.challengeId;
            SaveService.playerData.challengeProgress = data.progress;
            SaveService.Save(true);

            //update leaderboard info
            string facebookId = string.Empty;
            string name = string.Empty;

            // Without a Facebook login, the score is sent with empty name and Facebook id strings.
            if (FbService.instance.IsLoggedIn)
            {
                facebookId = FbService.instance.UserID;

                string leaderboardName = null;

                if (string.IsNullOrEmpty(FbService.instance.FirstName) &&
                    string.IsNullOrEmpty(FbService.instance.LastName))
                {
                    LogIt.Error("Challenge Manager", "Got no first name or last name");
                    leaderboardName = string.Empty;
                }
                else if (string.IsNullOrEmpty(FbService.instance.FirstName) &&
                         !string.IsNullOrEmpty(FbService.instance.LastName))
                {
                    leaderboardName = FbService.instance.LastName;
                }
                else if (!string.IsNullOrEmpty(FbService.instance.FirstName) &&
                         string.IsNullOrEmpty(FbService.instance.LastName))
                {
                    leaderboardName = FbService.instance.FirstName;
                }
                else if (!string.IsNullOrEmpty(FbService.instance.FirstName) &&
                         !string.IsNullOrEmpty(FbService.instance.LastName))
                {
                    // The name becomes the first name plus the last initial. For first name F and
                    // last name "Xy" this gives "F X."; a one-letter last name "X" gives "F X"
                    // with no period.
                    leaderboardName = FbService.instance.FirstName + " " + FbService.instance.LastName[0];

                    if (FbService.instance.LastName.Length > 1)
                    {
                        leaderboardName += ".";
                    }
                }

                name = leaderboardName;
            }
            DynamoDB.SetChallengeScoreForPlayer(data.challengeId, SaveService.playerData.playerId, name, facebookId, data.progress, (success) => 
            {
                LogIt.Log("Challenge progress save success:" + success);
            });
        }

        /// <summary>
        /// get number of crowns player will recieve on end of challenge
        /// </summary>
        /// <param name="rank">player rank as per leaderboard</param>
        /// <returns></returns>
        public static int GetNumberOfCrownsBasedOnRank(int rank = 0/*player rank*/)
        {
            // Returns 0 unless a challenge is in progress by the exclusive window test, so it is
            // also 0 once the challenge has ended.
            int numberOfCrowns = 0;

            if (challengeIsInProgress)
            {
                // With no reward table, any rank of 100 or less earns one crown, including the
                // default 0.
                if(ActiveChallengeData.challengeData.rewards.Count == 0)
                {
                    //without configured rewards, the top 100 ranks get one crown
                    if (rank <= 100)
                    {
                        numberOfCrowns = 1;
                    }
                }
                else
                {
                    // Each range is inclusive, and a later matching entry overrides an earlier
                    // one. With 1–3 paying 5 and 4–10 paying 2, rank 4 gets 2 and rank 11 gets 0.
                    foreach(ChallengeModeData.RewardDataForCrowns data in ActiveChallengeData.challengeData.rewards)
                    {
                        if(rank <= data.to && rank >= data.from)
                        {
                            numberOfCrowns = data.amount;
                        }
                    }
                }
            }
            return numberOfCrowns;
        }

        //load database
        private void LoadJSON(string localPath)
        {
            // Loads the database the same way the download callback does, but does not run
            // SetupChallenges, so the challenges' parsed times are not filled.
            if (File.Exists(localPath))
            {
                try
                {
                    m_challengeModeDatabase = ScriptableObject.CreateInstance<ChallengeModeDatabase>();

                    // Loading from Json..
                    m_challengeModeDatabase.LoadFromJson(localPath);
                }
                catch (Exception ex)
                {
                    LogIt.Error("ChallengeManager", ex.Message);
                }
            }
            else
            {
                LogIt.Error("ChallengeManager", "The file does not exist on the path.");
            }
        }

        /// <summary>
        /// call this function when player crosses Last level to see if challenge is not complete / player has not collected reward
        /// </summary>
        /// <returns>bool</returns>
        public static bool ShouldRewardPlayerIfChallengeComplete()
        {
            // True only when a saved challenge exists in the database, server time is fetched, the
            // time is at or after the end, and the reward is uncollected. GetCurrentChallengeState
            // also makes that saved challenge the shared challengeData.
            ActiveChallengeData currentChallengeData = GetCurrentChallengeState();
            if(currentChallengeData == null || (!ServerTime.isServerTimeFetched))
            {
                return false;
            }
            LogIt.Garth("ChallengeManager", "currentChallengeData: " + currentChallengeData);
            ChallengeModeData cData = GetChallengeModeData(currentChallengeData.challengeId);
            DateTime currentTime = ServerTime.GetCurrentServerDateTime();
            if (cData != null && currentTime >= cData.parsedEndTime && !SaveService.playerData.challengeRewardCollected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With the default load type this runs after the first scene loads. It creates a
        /// persistent object whose Start begins the download.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void CreateInstance ()
        {
            GameObject gO = new GameObject("ChallengeManager");
            m_instance = gO.AddComponent<ChallengeManager>();
            DontDestroyOnLoad(gO);
        }
    }

    /// <summary>
    /// ChallengeModeData
    /// The data set for individual challenge
    /// </summary>
    [Serializable]
    public class ChallengeModeData
    {
        public bool                         drawer;
        public string                       ID                          = string.Empty;
        /// <summary>
        /// The default placeholder matches neither parse that SetupChallenges tries, so an unset
        /// value leaves parsedStartTime at DateTime.MinValue.
        /// </summary>
        public string                       startDateTime               = "mm/dd/yyyy hh:mm:ss";
        public string                       endDateTime                 = "mm/dd/yyyy hh:mm:ss";
        /// <summary>
        /// Filled only by SetupChallenges. These two fields are what every window and reward check
        /// compares with server time.
        /// </summary>
        public DateTime                     parsedStartTime             = DateTime.MinValue;
        public DateTime                     parsedEndTime               = DateTime.MinValue;
        public string                       blurbId                     = string.Empty;
        public int                          numberOfPlayersToGetCrown   = 100;
        public PapaMissionType              missionType = PapaMissionType.PopColoredBubbles;

        /// <summary>
        /// An empty list makes BubblePopped count bubbles of every colour.
        /// </summary>
        public List<BubbleColorMask>        color    = new List<BubbleColorMask>();
        /// <summary>
        /// Matched by exact string in both SuperActivated and WinLevel; an empty list accepts
        /// anything.
        /// </summary>
        public List<string>                 superType = new List<string>();
        public List<int>                    superSelect = new List<int>();

        public List <RewardDataForCrowns>   rewards = new List<RewardDataForCrowns>();

        public string MinVersion = "0.0.0";

        [Serializable]
        public class RewardDataForCrowns
        {
            /// <summary>
            /// from and to are inclusive rank bounds; amount is the number of crowns for ranks in
            /// that range.
            /// </summary>
            public int from;
            public int to;
            public int amount;
        }

        public override string ToString()
        {
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            message.Append(Dump("Challenge ID:", ID));
            // ToLongTimeString shows only the time of day, so the dates of the window are not in
            // the dump.
            message.Append(Dump("parsedStartTime:", parsedStartTime.ToLongTimeString()));
            message.Append(Dump("parsedEndTime:", parsedEndTime.ToLongTimeString()));

            return message.ToString();
        }

        private string Dump(string name, object value)
        {
            return string.Format("{0}: {1}\n", name, value);
        }
    }
    
}
