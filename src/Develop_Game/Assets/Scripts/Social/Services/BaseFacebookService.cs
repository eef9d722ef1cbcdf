/*
 * Wraps the Facebook Unity SDK in one service that initializes it, logs the user in, reads profile
 * data, friends and permissions, and sends feed posts, app requests and Graph API calls. Every SDK
 * call is asynchronous, so results come back through lambdas that update the cached user fields
 * and raise the public events. InitService must run first: login, permission checks and the
 * logged-in-only methods do nothing or fail while the SDK is uninitialized. A successful login or
 * restored session sets UserID right away, then starts separate name, first/last name and friends
 * requests that fill the other properties later.
 */
using Facebook.Unity;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace QuameVio.Social
{
    /// <summary>
    /// Holds the signed-in user's cached identity and friends list, which are written only through
    /// private setters by the callbacks below, and raises events so callers can follow init, login
    /// and friends updates.
    /// </summary>
    public class BaseFacebookService : IFacebookService, QuameVio.ServerService.IService
    {
        public event Action FacebookInitDoneEvent;
        /// <summary>
        /// Raised from HideUnity with the inverse of the SDK's isGameShown flag, so true means the
        /// game should be hidden.
        /// </summary>
        public event Action<bool> FacebookHideUnityEvent;
        public event Action LoginStartedEvent;
        public event Action LoginSuccessEvent;
        public event Action LoginCancelledEvent;
        public event Action<string> LoginFailedEvent;
        public event Action LogoutEvent;
        public event Action FriendsListUpdated;

        /// <summary>
        /// Filter list for app request dialogs that limits the choices to friends who already use
        /// the app, as used by AskAllFriendsWhoPlayAppFor.
        /// </summary>
        public static readonly List<object> FILTER_APP_USERS =
            new List<object> { "app_users" };

        /// <summary>
        /// Filter list for app request dialogs that limits the choices to friends who do not use
        /// the app yet, as used by InviteFriends.
        /// </summary>
        public static readonly List<object> FILTER_NON_APP_USERS =
            new List<object> { "app_non_users" };

        /// <summary>
        /// Error strings passed to LoginFailedEvent; NO_INTERNET is raised by Login itself before
        /// the SDK is contacted.
        /// </summary>
        public static class ERRORS
        {
            // https://developers.facebook.com/docs/android/login-android/6.13#log-in-errors
            public const string NO_INTERNET = "NO_INTERNET";
            public const string UNDERAGE = "UNDERAGE";
        }
        
        /// <summary>
        /// Only non-error messages in FBDebug depend on this flag; errors are logged whatever its
        /// value.
        /// </summary>
        private bool m_showDebugMessages = false;

        /// <summary>
        /// Stays false until UpdateFriendsList first gets a response that is neither an error nor
        /// cancelled, so callers can tell an empty list from one that was never loaded.
        /// </summary>
        private bool m_didGetFriendsRun = false;

        private string m_userID = string.Empty;

        private string m_userName = string.Empty;

        private string m_firstName = string.Empty;

        private string m_lastName = string.Empty;

        /// <summary>
        /// Maps friend id to first name; replaced, not merged, on each successful
        /// UpdateFriendsList.
        /// </summary>
        private Dictionary<string, string> m_friendsList = new Dictionary<string, string>();

        #region Init

        /// <summary>
        /// Faceboook called InitService()
        /// </summary>
        public void InitService()
        {
            this.FBDebug("InitService() - called.");
            // The lambda runs once the SDK finishes initializing, and HideUnity is given to the
            // SDK as its hide/show delegate.
            FB.Init(() =>
            {
                FB.ActivateApp();
                UnityFacebookExtrasManager.SetNativeAppValue(true);
                // A session saved from an earlier run can already be active here, so the user id
                // is restored and the same lookups as a fresh login are started.
                if (FB.IsLoggedIn)
                {
                    this.FBDebug("InitService() - User was logged in to Facebook already.");
                    UserID = AccessToken.CurrentAccessToken.UserId;
                    // These three requests run in parallel and finish later, so UserName,
                    // FirstName, LastName and Friends may still be empty when
                    // FacebookInitDoneEvent fires below.
                    GetUserName("me", HandleGetUserNameCallback);

                    GetFirstLastName("me", HandleGetFirstAndLastNameCallback);

                    UpdateFriendsList();
                }
                else
                {
                    this.FBDebug("InitService() - User was not logged in to Facebook.");
                }

                // Raised whether or not a session was restored, after the lookups have only been
                // started.
                if (this.FacebookInitDoneEvent != null)
                {
                    this.FacebookInitDoneEvent();
                }

            }, HideUnity);
        }

        /// <summary>
        /// Returns true if the service was initialized.
        /// </summary>
        /// <returns>Returns false if InitService was not called yet.</returns>
        public bool IsInitialized
        {
            get { return FB.IsInitialized; }
        }

        #endregion

        #region Login

        public bool IsLoggedIn
        {
            // Checks initialization first, so this reads false until the SDK has been initialized.
            get { return IsInitialized && FB.IsLoggedIn; }
        }

        /// <summary>
        /// Starts the SDK read-permission login and reports the outcome through exactly one of
        /// LoginSuccessEvent, LoginCancelledEvent or LoginFailedEvent; the two early returns at the
        /// top raise no event.
        /// </summary>
        public void Login(string[] permissions)
        {
            if (!IsInitialized)
            {
                this.FBDebug("Login - Not Initialized.  Call InitService()", true);
                return;
            }

            if (FB.IsLoggedIn)
            {
                this.FBDebug("Login - Already logged in or in the process of loggin in.");
                return;
            }

            // Handle situations where there is no internet connection and a login is attempted.
            // Within seconds, the Facebook login succeeds with EMPTY access token.  This is NOT
            // what we want.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (this.LoginFailedEvent != null)
                {
                    this.LoginFailedEvent(ERRORS.NO_INTERNET);
                }
                return;
            }

            // Raised only once the precondition and connectivity checks have passed, just before
            // the SDK login dialog opens.
            if (this.LoginStartedEvent != null)
            {
                this.LoginStartedEvent();
            }

            FB.LogInWithReadPermissions(permissions, res =>
            {
                // Success needs no error text and no cancel; an is_logged_in entry in the result
                // can still turn it into a failure.
                bool isLoginSuccess = string.IsNullOrEmpty(res.Error) && !res.Cancelled;

                this.FBDebug("Login Result: " + res.RawResult);
                IDictionary<string, object> result = res.ResultDictionary;
                object isLoggedIn;
                // Example: Error empty, Cancelled false and is_logged_in false give isLoginSuccess
                // false; Cancelled is false, so LoginFailedEvent is raised with the empty Error
                // value.
                if (result.TryGetValue("is_logged_in", out isLoggedIn))
                {
                    isLoginSuccess = isLoginSuccess && (bool)isLoggedIn;
                }

                if (isLoginSuccess )
                {
                    if (string.IsNullOrEmpty(res.Error))
                    {
                        // UserID is set from the new access token before LoginSuccessEvent fires,
                        // but the name and friends fields are filled only when their own requests
                        // return.
                        UserID = res.AccessToken.UserId;
                        GetUserName("me", HandleGetUserNameCallback);
                        GetFirstLastName("me", HandleGetFirstAndLastNameCallback);
                        UpdateFriendsList();
                        if (this.LoginSuccessEvent != null)
                        {
                            this.LoginSuccessEvent();
                        }
                    }
                    else
                    {
                        if (this.LoginFailedEvent != null)
                        {
                            this.LoginFailedEvent(res.Error);
                        }
                    }
                }
                else
                {
                    if (res.Cancelled)
                    {
                        if (this.LoginCancelledEvent != null)
                        {
                            this.LoginCancelledEvent();
                        }
                    }
                    else
                    {
                        if (this.LoginFailedEvent != null)
                        {
                            this.LoginFailedEvent(res.Error);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Fetches the display name of the given id ("me" for the current user) and passes it to
        /// the callback, or passes "Unknown" when the request errors or is cancelled.
        /// </summary>
        public void GetUserName(string userId, Action<string> callback)
        {
            FB.API("/" + userId + "?fields=name", HttpMethod.GET, res =>
            {
                if (string.IsNullOrEmpty(res.Error) && !res.Cancelled)
                {
                    IDictionary<string, object> responseDictionary = res.ResultDictionary;
                    if (responseDictionary.ContainsKey("name"))
                    {
                        string fullName = responseDictionary["name"] as string;
                        callback(fullName);
                    }
                }
                else
                {
                    this.FBDebug("GetUserName - Cannot retrieve the name - " + userId);
                    callback("Unknown");
                }
            });
        }

        /// <summary>
        /// Attempts to populate FirstName and LastName properties. The result passes to the callback as well.
        /// </summary>
        public void GetFirstLastName(string fbId, Action<string, string> callback)
        {
            string query = "/" + fbId + "?fields=first_name,last_name";

            FacebookDelegate<IGraphResult> graphResultDelegate = (IGraphResult res) =>
            {
                if (string.IsNullOrEmpty(res.Error) && !res.Cancelled)
                {
                    IDictionary<string, object> responseDictionary = res.ResultDictionary;
                    string firstName = null;
                    string lastName = null;
                    // A missing field is logged but does not stop the callback, so a caller can
                    // get one name and a null for the other.
                    if (!Utilities.TryGetValue(responseDictionary, "first_name", out firstName))
                    {
                        LogIt.Error(this, "Unable to get first_name");
                    }
                    if (!Utilities.TryGetValue(responseDictionary, "last_name", out lastName))
                    {
                        LogIt.Error(this, "Unable to get last_name");
                    }
                    if (callback == null)
                    {
                        LogIt.Error(this, "Requested first and last name but then not listening");
                    }
                    else
                    {
                        callback(firstName, lastName);
                    }
                }
                else
                {
                    LogIt.Error(this, "Error trying to GetFirstLastName");
                    if (callback != null)
                    {
                        callback(null, null);
                    }
                }
            };

            FB.API(query, HttpMethod.GET, graphResultDelegate);
        }

        /// <summary>
        /// Checks if the user has permissions, prompts if is needed and allowed.
        /// </summary>
        public void CheckPermission(string[] permissions, bool askNow, Action<bool> callback)
        {
            // Fails at once with false instead of waiting, so the callback is always invoked, even
            // before initialization.
            if (!IsInitialized)
            {
                this.FBDebug("Login - Not Initialized.  Call InitService()", true);
                callback(false);
                return;
            }

            FB.API("/me/permissions", HttpMethod.GET, res =>
            {
                if (string.IsNullOrEmpty(res.Error) && !res.Cancelled)
                {
                    this.FBDebug("CheckPermission - JSON = " + res.RawResult);
                    IDictionary<string, object> myResultDictionary = res.ResultDictionary;

                    bool hasPermission = true;
                    if (myResultDictionary.ContainsKey("data"))
                    {
                        List<object> dataList = myResultDictionary["data"] as List<object>;
                        // Each requested permission is searched for across the whole data list;
                        // one permission missing or not granted makes the overall result false.
                        // Example: asking for email and user_friends when only email is granted
                        // gives false.
                        foreach (string permission in permissions)
                        {
                            bool hasThisPermission = false;
                            if (dataList != null)
                            {
                                foreach (object eachItem in dataList)
                                {
                                    Dictionary<string, object> itemDict = eachItem as Dictionary<string, object>;
                                    if (itemDict != null &&
                                        itemDict.ContainsKey("permission") &&
                                        (itemDict["permission"] as string) == permission &&
                                        itemDict.ContainsKey("status") &&
                                        (itemDict["status"] as string) == "granted")
                                    {
                                        hasThisPermission = true;
                                    }
                                }
                            }

                            if (!hasThisPermission)
                            {
                                // Doesn't have this specific permission.
                                this.FBDebug("CheckPermission - Did not have permission - " + permission);
                                hasPermission = false;
                            }
                        }
                    }

                    if (!hasPermission && askNow)
                    {
                        // Needs permission, popup to ask for them.
                        FB.LogInWithPublishPermissions(permissions, result =>
                        {
                            if (string.IsNullOrEmpty(result.Error))
                            {
                                // There was no error, so we can call it again to see if we got the results.
                                // Set askNow to false so we don't loop eternally.
                                CheckPermission(permissions, false, callback);
                            }
                            else
                            {
                                // They did not accept the permission, so the result is to no longer has permition.
                                callback(false);
                            }
                        });
                        return;
                    }

                    // Didn't ask OR there were no errors.  Just pass the has permission status into the callback.
                    callback(hasPermission);
                }
                else
                {
                    this.FBDebug("CheckPermission() - Failed with error - " + res.Error);
                    callback(false);
                }
            });
        }

        /// <summary>
        /// Log Out user out of Facebook
        /// </summary>
        public void LogOut()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
                UserID = string.Empty;
                UserName = string.Empty;

                if (this.LogoutEvent != null)
                {
                    this.LogoutEvent();
                }
            }
        }
        #endregion

        #region Getter/Setters
        public bool ShowDebugOutput
        {
            get { return m_showDebugMessages; }
            set { m_showDebugMessages = value; }
        }

        public string UserID
        {
            get { return m_userID; }
            private set { m_userID = value; }
        }

        public string UserName
        {
            get { return m_userName; }
            private set { m_userName = value; }
        }

        public string FirstName
        {
            get { return m_firstName; }
            private set { m_firstName = value; }
        }

        public string LastName
        {
            get { return m_lastName; }
            private set { m_lastName = value; }
        }

        /// <summary>
        /// Opens the SDK feed share dialog with the given fields. When not logged in it only logs
        /// an error and the callback is never invoked.
        /// </summary>
        public void Feed(string               toId        = "",
                         Uri                  link        = null,
                         string               linkName    = "",
                         string               linkCaption = "",
                         string               linkDescription = "",
                         Uri                  picture     = null, 
                         string               mediaSource = "",
                         FacebookDelegate<IShareResult> callback = null)
        {
            if (IsLoggedIn)
            {
                FB.FeedShare(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, callback);
            }
            else
            {
                LogIt.Error(this, "Cannot FeedShare when not logged in");
            }
        }

        public bool DidGetFriendsRun
        {
            get { return m_didGetFriendsRun; }
            private set { m_didGetFriendsRun = value; }
        }

        /// <summary>
        /// Requests /me/friends with id and first_name and, on success, replaces Friends with a
        /// freshly built id-to-first-name map, marks DidGetFriendsRun and raises
        /// FriendsListUpdated.
        /// </summary>
        public void UpdateFriendsList()
        {
            FB.API("/me/friends?fields=id,first_name", HttpMethod.GET, getFriendsResult => 
            {
                // A cancelled request is dropped silently; only real errors are logged, and in
                // both cases the previous list and DidGetFriendsRun are kept.
                if (string.IsNullOrEmpty(getFriendsResult.Error) && !getFriendsResult.Cancelled)
                {
                    IDictionary<string, object> resultObj = getFriendsResult.ResultDictionary;
                    // Built separately so Friends is swapped in only after the whole response has
                    // been parsed.
                    Dictionary<string, string> localFriendList = new Dictionary<string, string>();
                    if (resultObj.ContainsKey("data"))
                    {
                        var friendsForJsonParsing = new List<object>();
                        friendsForJsonParsing = (List<object>)resultObj["data"];
                        if (friendsForJsonParsing != null && friendsForJsonParsing.Count > 0)
                        {
                            foreach (object anObject in friendsForJsonParsing)
                            {
                                var tempFriendDic = (Dictionary<string, object>)anObject;
                                if (tempFriendDic != null)
                                {
                                    // Friends missing an id or first_name field are stored with an
                                    // empty string in its place.
                                    string id = (!tempFriendDic.ContainsKey("id")) ? string.Empty : (string)tempFriendDic["id"];
                                    string firstName = (!tempFriendDic.ContainsKey("first_name")) ? string.Empty : (string)tempFriendDic["first_name"];
                                    localFriendList.Add(id, firstName);
                                }
                            }
                        }
                    }

                    // The old dictionary is emptied before being replaced, so any caller still
                    // holding the previous Friends reference sees an empty map rather than stale
                    // entries.
                    Friends.Clear();
                    Friends = localFriendList;
                    DidGetFriendsRun = true;

                    if (FriendsListUpdated != null)
                    {
                        FriendsListUpdated();
                    }
                }
                else if (!getFriendsResult.Cancelled)
                {
                    this.FBDebug("UpdateFriendsList() - Error getting friends. - " + getFriendsResult.Error, true);
                }
            });
        }

        public Dictionary<string, string> Friends
        {
            get { return m_friendsList; }
            private set { m_friendsList = value;}
        }
        #endregion

        #region Invite Friends
        /// <summary>
        /// Opens an app request dialog that offers only friends not yet using the app and reports
        /// true on a sent request, false on error or cancel. When not logged in it logs in first
        /// and retries the invite after a successful login.
        /// </summary>
        public void InviteFriends(string message, string title, Action<bool> callback = null)
        {
            if (IsLoggedIn)
            {
                FB.AppRequest(
                    message: message,
                    to: null,
                    filters: FILTER_NON_APP_USERS,
                    excludeIds: null,
                    maxRecipients: null,
                    data: null,
                    title: title,
                    callback: res =>
                    {
                        if (string.IsNullOrEmpty(res.Error) && !res.Cancelled)
                        {
                            LogIt.Log(this.GetType() + "::InviteFriends() -  " + res.RawResult);
                            if (callback != null)
                            {
                                callback(true);
                            }
                        }
                        else
                        {
                            if (callback != null)
                            {
                                callback(false);
                            }
                        }
                    });
            }
            else
            {
                InviteFriendsLogin(message, title, callback);
            }
        }

        /// <summary>
        /// Subscribes one-off handlers to the login events, then starts a login with the profile,
        /// email and friends permissions.
        /// </summary>
        private void InviteFriendsLogin(string message, string title, Action<bool> callback = null)
        {
            // Declared as null first so detachHandlers can capture these variables and remove the
            // delegates assigned to them below.
            Action handleLoginSuccess = null;
            Action<string> handleLoginFail = null;
            Action handleLoginCancel = null;
            // Each outcome handler calls this first, so only the first login outcome after this
            // call is handled and later logins do not repeat the invite.
            Action detachHandlers = delegate
            {
                LoginSuccessEvent -= handleLoginSuccess;
                LoginFailedEvent -= handleLoginFail;
                LoginCancelledEvent -= handleLoginCancel;
            };

            // On success InviteFriends runs again; IsLoggedIn is now true, so it sends the request
            // instead of looping back into login.
            handleLoginSuccess = delegate ()
            {
                detachHandlers();
                InviteFriends(message, title, callback);
            };

            handleLoginFail = delegate (string error)
            {
                detachHandlers();
                LogIt.Error("BaseFacebookService", error);
                if (callback != null)
                {
                    callback(false);
                }
            };

            handleLoginCancel = delegate ()
            {
                detachHandlers();
                if (callback != null)
                {
                    callback(false);
                }
            };

            // Handlers are attached before Login is called because the no-internet failure is
            // raised synchronously inside Login.
            LoginSuccessEvent += handleLoginSuccess;
            LoginFailedEvent += handleLoginFail;
            LoginCancelledEvent += handleLoginCancel;
            Login(new string[]
            {
                "public_profile",
                "email",
                "user_friends",
            });
        }
        #endregion

        #region Profile Image
        /// <summary>
        /// Downloads the profile picture through the Graph API and returns it with the id that was
        /// actually requested, so callers can match replies to users.
        /// </summary>
        public void GetProfilePicture(string p_userId, Action<string, Texture2D> callback = null)
        {
            if (callback == null)
            {
                LogIt.Error("BaseFacebookService", "Getting profile picture for no reason. No one us using the response.");
            }

            // An empty id falls back to the current UserID; if that is also empty the request is
            // still sent after logging an error.
            if (string.IsNullOrEmpty(p_userId))
            {
                // This is a workaround to likely an old code bug where a string.Empty or null
                // was opassed. I don't know why our IsGuest vs IsRealConnection checks were not preventing
                // us from even getting here.
                p_userId = UserID;

                if (string.IsNullOrEmpty(p_userId))
                {
                    LogIt.Error("BaseFacebookService", "Attempting to get profile pic of no one.");
                }
            }

            FacebookDelegate<IGraphResult> graphResultDelegate = (IGraphResult res) =>
            {
                // Any null result, error or cancel is reported as a null texture, so the callback
                // receives exactly one response per request.
                if (res == null || !string.IsNullOrEmpty(res.Error) || res.Cancelled)
                {
                    if (callback != null)
                    {
                        callback(p_userId, null);
                    }
                }
                else
                {
                    // A success without a texture is logged but still passed on, so callers must
                    // handle a null texture on both paths.
                    if (res.Texture == null)
                    {
                        LogIt.Error("BaseFacebookService", "Unexpected success with a null Texture");
                    }
                    if (callback != null)
                    {
                        callback(p_userId, res.Texture);
                    }
                }
            };

            var imgPath = "/" + p_userId + "/picture";
            FB.API(imgPath, HttpMethod.GET, graphResultDelegate);
        }
        #endregion

        #region Graph API
        /// <summary>
        /// Forwards a Graph API call only while logged in; otherwise nothing is sent and the
        /// callback is never invoked.
        /// </summary>
        public void CallAPI(  string path,
                            HttpMethod method, 
                            FacebookDelegate<IGraphResult> callback, 
                            IDictionary<string, string> data = null)
        {
            if (IsLoggedIn)
            {
                FB.API(path, method, callback, data);
            }
        }

        #endregion

        #region Application Invites

        /// <summary>
        /// Forwards a plain app request to the SDK while logged in; when logged out it does nothing
        /// and the callback is not invoked. The same holds for the two overloads below.
        /// </summary>
        public void AppRequest(string                          message, 
                            string[]                         to = null, 
                            List<object>                     filters = null, 
                            string[]                         excludeIds = null, 
                            int?                             maxRecipients = null, 
                            string                           data = "", 
                            string                           title = "", 
                            FacebookDelegate<IAppRequestResult> callback = null) 
        {
            if (IsLoggedIn)
            {
                FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
            }
        }

        /// <summary>
        /// Overload that attaches an Open Graph action type and object id and lets the dialog pick
        /// recipients through filters, exclusions and a recipient limit.
        /// </summary>
        public void AppRequest(string                          message, 
                                        OGActionType                     actionType,
                                        string                           objectId,
                                        List<object>                     filters = null, 
                                        string[]                         excludeIds = null, 
                                        int?                             maxRecipients = null, 
                                        string                           data = "", 
                                        string                           title = "", 
                                        FacebookDelegate<IAppRequestResult> callback = null) {
            if (IsLoggedIn)
            {
                FB.AppRequest(message, actionType, objectId, filters, excludeIds, maxRecipients, data, title, callback);
            }
        }

        /// <summary>
        /// Overload that attaches an Open Graph action type and object id and sends to an explicit
        /// list of recipient ids instead of filters.
        /// </summary>
        public void AppRequest(string                          message, 
                                        OGActionType                     actionType,
                                        string                           objectId,
                                        string[]                         toList = null,
                                        string                           data = "", 
                                        string                           title = "", 
                                        FacebookDelegate<IAppRequestResult> callback = null) {
            if (IsLoggedIn)
            {
                FB.AppRequest(message, actionType, objectId, toList, data, title, callback);
            }
        }
       
        /// <summary>
        /// Tries to locate all friends which have the game installed. To be used for multiplayer invitations.
        /// </summary>
        public void AskAllFriendsWhoPlayAppFor(string message, string item, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            // Goes through the filter-based overload with FILTER_APP_USERS, so only friends who
            // use the app are offered, with no exclusions and no recipient limit.
            AppRequest(message, OGActionType.ASKFOR, item, FILTER_APP_USERS, null, null, data, title, callback);
        }

        /// <summary>
        /// Sends an item to any number of friends. NOT to friends only using the game.
        /// </summary>
        public void SendItemToFriends(string message, string item, string[] friendIds, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            // Goes through the explicit-list overload, so the recipients are exactly friendIds and
            // no app-user filter applies.
            AppRequest(message, OGActionType.SEND, item, friendIds, data, title, callback);
        }

        public void GetAppRequests(FacebookDelegate<IGraphResult> callback)
        {
            // Reads the current user's pending app requests through CallAPI, so nothing happens
            // when not logged in.
            CallAPI("/me/apprequests", HttpMethod.GET, callback, null);
        }

        public void DeleteMessageId(string messageId, FacebookDelegate<IGraphResult> callback = null)
        {
            // Sends an HTTP DELETE for the given request id through CallAPI, so nothing happens
            // when not logged in.
            CallAPI("/" + messageId, HttpMethod.DELETE, callback, null);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Delegate given to FB.Init; it turns the SDK's "game shown" flag into the "hide" value
        /// carried by FacebookHideUnityEvent.
        /// </summary>
        private void HideUnity(bool isGameShown)
        {
            this.FBDebug("HideUnity() - isGameShown = " + isGameShown);
            if (FacebookHideUnityEvent != null)
            {
                FacebookHideUnityEvent(!isGameShown);
            }
        }

        /// <summary>
        /// Errors always go to the error log, while other messages are logged as warnings only when
        /// ShowDebugOutput is on; both are prefixed with the runtime type so subclasses show their
        /// own name.
        /// </summary>
        private void FBDebug(string message, bool isError = false)
        {
            if (isError)
            {
                LogIt.Error("BaseFacebookService", this.GetType() + "::" + message);
            }
            else if (ShowDebugOutput)
            {
                LogIt.Warn(this.GetType() + "::" + message);
            }
        }

        /// <summary>
        /// Handles the callback from GetUserName and sets the internal variable.
        /// </summary>
        /// <param name="userName"></param>
        private void HandleGetUserNameCallback(string userName)
        {
            // Receives "Unknown" when the name lookup fails, so UserName can hold that text
            // instead of a real name.
            UserName = userName;
        }

        /// <summary>
        /// Handles the callback from GetFirstLastName and sets the internal variables.
        /// </summary>
        private void HandleGetFirstAndLastNameCallback(string firstName, string lastName)
        {
            // Both values can arrive as null when the lookup fails, and they overwrite any names
            // stored before.
            FirstName = firstName;
            LastName = lastName;
        }
        #endregion
    }
}
