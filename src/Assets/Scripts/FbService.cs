/*
 * Singleton Facebook service built on BaseFacebookService. It adds feed sharing, heart requests
 * between friends, and a per-friend 24-hour cooldown for sending lives. ShareScore and both
 * send-hearts methods check reachability first. With no network they raise ShareScoreFailedEvent
 * or SendHeartsFailedEvent with "NO_INTERNET" and do not call the SDK. A successful send stores
 * the current UTC ticks under friendId + SEND_LIFE_PREF_KEY in PlayerPrefs, and
 * CanSendLifeToFriend reads those same keys back. The Graph score calls are marked obsolete.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.Frameworks.Localization;
using QuameVio.Social;
using UnityEngine;

public class FbService : BaseFacebookService
{
    /// <summary>
    /// The enum name as a string ("SentLife" or "RequestLife") is sent as the data field of app
    /// requests to tag their kind.
    /// </summary>
    public enum MessageType
    {
        Undefined = 0,

        SentLife = 1,
        RequestLife = 2
    }

    public event Action<string> SendHeartsFailedEvent;
    public event Action<string> ShareScoreFailedEvent;

    /// <summary>
    /// Created eagerly by the static initializer; the private constructor runs InitService once for
    /// the whole app.
    /// </summary>
    public static readonly FbService instance = new FbService();
    /// <summary>
    /// Each set forwards the value to UnityFacebookExtrasManager; get only returns the cached
    /// field.
    /// </summary>
    public static bool IosNativeLoginOverride
    {
        get
        {
            return m_iosNativeLoginOverride;
        }
        set
        {
            m_iosNativeLoginOverride = value;
            UnityFacebookExtrasManager.SetNativeAppValue(m_iosNativeLoginOverride);
        }
    }

    private const string heartProductId = "YOUR_HEART_OBJECT_ID";// silver_lives object
    /// <summary>
    /// Appended to a friend's user id to form that friend's cooldown key in PlayerPrefs.
    /// </summary>
    public const string SEND_LIFE_PREF_KEY = "LIFE_PREF_TIMER";
    public const string APP_NAME = "Lannodex Bubble Story";

    private static bool m_iosNativeLoginOverride;

    private FbService() { InitService(); }

    public void ShareScore(string text, FacebookDelegate<IShareResult> callback = null)
    {
        // Detects only a missing network connection, not whether Facebook itself can be reached.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (ShareScoreFailedEvent != null)
            {
                ShareScoreFailedEvent.Invoke("NO_INTERNET");
            }
            return;
        }
        Feed(string.Empty, GetAppUriLink, Localization.GetText("Lannodex Bubble Story "), string.Empty, text, GetAppImageUriLink, string.Empty, callback);
    }

    [Obsolete("We will be tracking scores on the publisher's servers.")]
    public void ReportScore(int mivilinCount)
    {
        // The score is sent as a string form field to the /me/scores Graph endpoint.
        Dictionary<string, string> formData = new Dictionary<string, string>();
        formData["score"] = mivilinCount.ToString();
        CallAPI("/me/scores", HttpMethod.POST, HandleReportScoreResult, formData);
    }

    [Obsolete("We will be tracking scores on the publisher's servers.")]
    public void GetFriendScores()
    {
        if (!IsLoggedIn)
        {
            LogIt.Error("FbService", "Cannot GetFriendScores if not IsLoggedIn");
            return;
        }

        // Queries the app's scores endpoint with the current token, which is why login is checked
        // above.
        string apiPath = "/" + FB.AppId + "/scores";
        Dictionary<string, string> formData = new Dictionary<string, string>();
        formData["access_token"] = AccessToken.CurrentAccessToken.TokenString;
        CallAPI(apiPath, HttpMethod.GET, HandleGetFriendScoresResult, formData);
    }

    public void SendHeartsToAllFriends(FacebookDelegate<IAppRequestResult> resultCallback)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (SendHeartsFailedEvent != null)
            {
                SendHeartsFailedEvent.Invoke("NO_INTERNET");
            }
            return;
        }
        // Passing null recipients leaves the choice of friends to the request dialog, so no
        // cooldown timestamps are written on this path.
        FB.AppRequest(Localization.GetText("SendHearts_text"), OGActionType.SEND,heartProductId, null, MessageType.SentLife.ToString(), Localization.GetText("FB_SelectFriends"), resultCallback);
    }

    public void SendHeartsToListOfFriends(List<string> friendsToSendHeartTo, FacebookDelegate<IAppRequestResult> resultCallback)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (SendHeartsFailedEvent != null)
            {
                SendHeartsFailedEvent.Invoke("NO_INTERNET");
            }
            return;
        }
        // Wraps the caller's callback so cooldowns are recorded before it runs.
        FB.AppRequest(Localization.GetText("SendHearts_text"), OGActionType.SEND,heartProductId, friendsToSendHeartTo, MessageType.SentLife.ToString(), Localization.GetText("FB_SelectFriends"), delegate(IAppRequestResult result)
        {
            Debug.Log("Send hearts result :" + result.RawResult);
            // Timestamps are written only when there is no error and the dialog was not cancelled;
            // resultCallback is invoked in every case.
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                for (int i = 0; i < friendsToSendHeartTo.Count; i++)
                {
                    // Each listed friend gets the current UTC ticks, which CanSendLifeToFriend
                    // compares against.
                    var timerValue = System.DateTime.UtcNow.Ticks;
                    string FacebookIDWithPrefix = friendsToSendHeartTo[i] + FbService.SEND_LIFE_PREF_KEY;
                    PlayerPrefs.SetString(FacebookIDWithPrefix, timerValue.ToString());
                    PlayerPrefs.Save();
                }
                Sony.Analytics.Lives_Event(LifeEffector.SENT, -1);
            }
            if (resultCallback != null)
            {
                resultCallback(result);
            }
        });
    }

    [Obsolete("We will be tracking scores on the publisher's servers.")]
    private void HandleGetFriendScoresResult(IGraphResult result)
    {
        Debug.Log("Friends scores raw result: " + result.RawResult);
        if (!string.IsNullOrEmpty(result.Error))
        {
            LogIt.Error("FbService", "HandleGetFriendScoresResult received error " + result.Error);
        }
        else if (result.ResultDictionary == null)
        {
            LogIt.Error("FbService", "HandleGetFriendScoresResult received a null ResultDictionary.");
        }
        else
        {
            Debug.Log("data value has type " + result.ResultDictionary["data"].GetType());
            List<object> scoreList = result.ResultDictionary["data"] as List<object>;
            if (scoreList != null)
            {
                foreach (object scoreInfo in scoreList)
                {
                    Dictionary<string, object> scoreInfoDic = scoreInfo as Dictionary<string, object>;
                    if (scoreInfoDic != null)
                    {
                        Debug.Log("score has type " + scoreInfoDic["score"].GetType());
                        long score = (long)scoreInfoDic["score"];
                        Dictionary<string, object> user = scoreInfoDic["user"] as Dictionary<string, object>;
                        if (user != null)
                        {
                            string userName = user["name"] as string;
                            string userId = user["id"] as string;
                            Debug.Log("Successfully got a score of " + score + " for user " + userName + " with userId " + userId);
                        }
                    }
                }
            }
        }
    }

    [Obsolete("We will be tracking scores on the publisher's servers.")]
    private void HandleReportScoreResult(IGraphResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.LogError(result.RawResult);
            LogIt.Error("FbService", "HandleReportScoreResult got " + result.Error);
        }
    }

    public void AskFriendsForHearts()
    {
        // Targets only friends who play the app; any recipients returned in result.To also get a
        // HeartRequested notification.
        AskAllFriendsWhoPlayAppFor("Ask your friends for lives", heartProductId, MessageType.RequestLife.ToString(), Localization.GetText("FB_AskForLives"), delegate (IAppRequestResult result) {
            Debug.Log(this.GetType() + "::AskFriends() returned - " + result.RawResult);
            if (result.To != null)
            {
                TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartRequested, new List<string>(result.To), null);
            }
        });
    }

    public bool CanSendLifeToFriend(string userId)
    {
        // The player's own id is never eligible.
        if (userId == UserID)
        {
            return false;
        }
        string heartTimerPrefID = userId + SEND_LIFE_PREF_KEY;
        // A missing key defaults to "0", and a failed parse also leaves 0, so the stamp becomes
        // tick 0 (year 1) and the method returns true. Example: a stamp 2 hours old gives 2h,
        // which is not above 24h, so it returns false; exactly 24h also returns false because the
        // test is strict.
        string timerValue = PlayerPrefs.GetString(heartTimerPrefID, "0");
        long minutesInTicks = 0;
        long.TryParse(timerValue, out minutesInTicks);
        DateTime lastSendLifeTimer = new DateTime(minutesInTicks);
        TimeSpan oneDay = new TimeSpan(24, 0, 0); //24 hours
        var timeSinceSendLife = System.DateTime.UtcNow - lastSendLifeTimer;
        if (timeSinceSendLife > oneDay)
        {
            return true;
        }
        return false;
    }

    #region PRIVATES

    /// <summary>
    /// Builds a new Uri on every access.
    /// </summary>
    private System.Uri GetAppUriLink
    {
        get
        {
            return new System.Uri("https://fb.me/YOUR_APP_LINK_ID");
        }
    }
    private System.Uri GetAppImageUriLink
    {
        get
        {
            return new System.Uri("https://cdn.studio.example/bubble/en-us/content/test/512x512.png");
        }
    }
    #endregion PRIVATES
}
