// Stand-in for the Facebook Unity SDK (Facebook.Unity: FB, AccessToken, results, FacebookDelegate, HttpMethod, OGActionType,
// Utilities). A sign-in stand-in, not a rebuilt service:
// - FB.Init succeeds; the callback comes the next frame. A login is kept on the device as the SDK keeps its token: in
//   <Host.DataPath>/facebook-session.json, restored by FB.Init (if it is for the same test account), removed by LogOut.
// - Login answers for ONE local test account: id from the setting LANNODEX_FB_USER_ID, name from LANNODEX_FB_USER_NAME.
//   With no id set, login answers "cancelled". The granted permissions are the ones asked for.
// - Friends: the setting LANNODEX_FB_FRIENDS names the test account's friends, "id:Name,id:Name" (each a test account that
//   can log in on its own run), plus any a test adds with FacebookStandIn.AddFriend.
// - Graph API (answers the next frame, only when logged in): "/me" or "/<id>" (fields id, name, first_name, last_name of the
//   user or of a friend), "/me/friends" (the friends above),
//   "/me/permissions", "/<id>/picture" (a blank texture), "/me/apprequests" (the kept requests addressed to the user),
//   DELETE "/<requestId>" (removes that request). Anything else answers an error.
// - App requests are kept: FB.AppRequest stores a request from the user to its recipients (given ids, or every friend when the
//   game lets the user pick; no recipient = cancelled). Tests add incoming ones with FacebookStandIn.AddAppRequest. With the
//   setting LANNODEX_FB_REQUESTS (a file) they are kept there, read before and written after each use, so the runs of two
//   accounts that name each other as friends exchange lives as Facebook would carry them; without it, for the run only.
// - FeedShare and LogAppEvent are printed.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    internal sealed class StandInResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }
        public string PostId { get; set; }

        internal static StandInResult Ok(Dictionary<string, object> dictionary)
        {
            return new StandInResult { ResultDictionary = dictionary, RawResult = JsonConvert.SerializeObject(dictionary) };
        }

        internal static StandInResult Failed(string error)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object> { { "error", error } };
            return new StandInResult { Error = error, ResultDictionary = dictionary, RawResult = JsonConvert.SerializeObject(dictionary) };
        }

        internal static StandInResult WasCancelled()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object> { { "cancelled", true } };
            return new StandInResult { Cancelled = true, ResultDictionary = dictionary, RawResult = JsonConvert.SerializeObject(dictionary) };
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object o;
            if (dictionary != null && dictionary.TryGetValue(key, out o) && o is T t)
            {
                value = t;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    // The test account's world kept by the stand-in: friends and app requests.
    public static class FacebookStandIn
    {
        internal static readonly List<Dictionary<string, object>> Friends = new List<Dictionary<string, object>>();
        internal static readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
        static long s_nextId = 1;

        static FacebookStandIn()
        {
            StandIn.Host.OnReset += Clear;
        }

        public static void AddFriend(string id, string name)
        {
            Friends.Add(Person(id, name));
        }

        // The friends named by LANNODEX_FB_FRIENDS ("id:Name,id:Name"), then those a test added.
        internal static List<Dictionary<string, object>> AllFriends()
        {
            List<Dictionary<string, object>> friends = new List<Dictionary<string, object>>();
            string setting = StandIn.Host.Setting("LANNODEX_FB_FRIENDS");
            if (!string.IsNullOrEmpty(setting))
            {
                foreach (string entry in setting.Split(','))
                {
                    string[] parts = entry.Split(new[] { ':' }, 2);
                    if (parts[0].Trim().Length > 0)
                    {
                        friends.Add(Person(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : parts[0].Trim()));
                    }
                }
            }
            friends.AddRange(Friends);
            return friends;
        }

        static string RequestsPath
        {
            get
            {
                string path = StandIn.Host.Setting("LANNODEX_FB_REQUESTS");
                return string.IsNullOrEmpty(path) ? null : path;
            }
        }

        // The kept requests as the file holds them now (plain dictionaries and lists, as the SDK's JSON gives them).
        internal static void Load()
        {
            if (RequestsPath == null || !File.Exists(RequestsPath))
            {
                return;
            }
            Requests.Clear();
            JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(RequestsPath))) { DateParseHandling = DateParseHandling.None };
            foreach (Newtonsoft.Json.Linq.JToken request in Newtonsoft.Json.Linq.JArray.Load(reader))
            {
                Requests.Add((Dictionary<string, object>)Plain(request));
            }
        }

        internal static void Save()
        {
            if (RequestsPath != null)
            {
                File.WriteAllText(RequestsPath, JsonConvert.SerializeObject(Requests, Formatting.Indented));
            }
        }

        static object Plain(Newtonsoft.Json.Linq.JToken token)
        {
            switch (token.Type)
            {
                case Newtonsoft.Json.Linq.JTokenType.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (Newtonsoft.Json.Linq.JProperty property in ((Newtonsoft.Json.Linq.JObject)token).Properties())
                    {
                        dictionary[property.Name] = Plain(property.Value);
                    }
                    return dictionary;
                case Newtonsoft.Json.Linq.JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (Newtonsoft.Json.Linq.JToken item in (Newtonsoft.Json.Linq.JArray)token)
                    {
                        list.Add(Plain(item));
                    }
                    return list;
                default:
                    return ((Newtonsoft.Json.Linq.JValue)token).Value;
            }
        }

        // An app request sent to the test user; returns its id.
        public static string AddAppRequest(string fromId, string fromName, string message, string data)
        {
            return Store(Person(fromId, fromName), new List<string> { FB.UserId }, message, data, null);
        }

        // Every kept request (sent by the user or to it), newest last.
        public static IReadOnlyList<Dictionary<string, object>> AppRequests { get { return Requests; } }

        internal static string Store(Dictionary<string, object> from, List<string> to, string message, string data, string actionType)
        {
            Load();
            // ids never come back (a device keeps a request's read flag by its id), also across runs sharing the file
            long number = Math.Max(s_nextId, DateTime.UtcNow.Ticks);
            while (Requests.Exists(r => (string)r["id"] == "standin-request-" + number))
            {
                number++;
            }
            s_nextId = number + 1;
            string id = "standin-request-" + number;
            Dictionary<string, object> request = new Dictionary<string, object>
            {
                { "id", id },
                { "from", from },
                { "to", new List<object>(to) },
                { "message", message },
                { "data", data },
                { "created_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000") }
            };
            if (actionType != null)
            {
                request["action_type"] = actionType;
            }
            Requests.Add(request);
            Save();
            return id;
        }

        internal static Dictionary<string, object> Person(string id, string name)
        {
            string first = name ?? string.Empty;
            string last = string.Empty;
            int space = first.IndexOf(' ');
            if (space > 0)
            {
                last = first.Substring(space + 1);
                first = first.Substring(0, space);
            }
            return new Dictionary<string, object> { { "id", id }, { "name", name }, { "first_name", first }, { "last_name", last } };
        }

        static void Clear()
        {
            Friends.Clear();
            Requests.Clear();
            s_nextId = 1;
        }
    }

    public static class FB
    {
        static bool s_initialized;
        static readonly List<string> s_permissions = new List<string>();

        static FB()
        {
            StandIn.Host.OnReset += () =>
            {
                s_initialized = false;
                s_permissions.Clear();
                AccessToken.CurrentAccessToken = null;
            };
        }

        public static bool IsInitialized { get { return s_initialized; } }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        /// <summary>
        /// This is always the same fixed id here. The SDK reads the app id set in the project's
        /// Facebook settings.
        /// </summary>
        public static string AppId { get { return "standin-app"; } }

        internal static string UserId { get { return Setting("LANNODEX_FB_USER_ID"); } }

        static string Setting(string name)
        {
            string value = StandIn.Host.Setting(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// onHideUnity and authResponse are ignored because no dialog ever covers the game here.
        /// The SDK calls onHideUnity when a dialog does cover it.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            StandIn.Later.Call(() =>
            {
                s_initialized = true;
                RestoreSession();
                onInitComplete?.Invoke();
            });
        }

        static string SessionPath { get { return Path.Combine(StandIn.Host.DataPath, "facebook-session.json"); } }

        static void RestoreSession()
        {
            if (AccessToken.CurrentAccessToken != null || UserId == null || !File.Exists(SessionPath))
            {
                return;
            }
            Dictionary<string, object> session = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(SessionPath));
            if (session == null || (session["userId"] as string) != UserId)
            {
                return;
            }
            s_permissions.Clear();
            s_permissions.AddRange(((Newtonsoft.Json.Linq.JArray)session["permissions"]).ToObject<List<string>>());
            AccessToken.CurrentAccessToken = new AccessToken("standin-token-" + UserId, UserId, DateTime.UtcNow.AddDays(60), s_permissions.ToArray());
        }

        static void SaveSession()
        {
            Directory.CreateDirectory(StandIn.Host.DataPath);
            File.WriteAllText(SessionPath, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "userId", AccessToken.CurrentAccessToken.UserId },
                { "permissions", s_permissions }
            }));
        }

        /// <summary>
        /// This body is empty. The SDK logs an app activation event for Facebook's analytics.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        /// <summary>
        /// Read and publish logins take the same path here, and the permissions asked for are added
        /// to those kept since the last LogOut. The SDK shows a login dialog where the user can
        /// decline some, but here none are ever declined.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            StandIn.Later.Call(() =>
            {
                string userId = UserId;
                if (userId == null)
                {
                    callback?.Invoke(StandInResult.WasCancelled());
                    return;
                }
                if (permissions != null)
                {
                    foreach (string p in permissions)
                    {
                        if (!s_permissions.Contains(p))
                        {
                            s_permissions.Add(p);
                        }
                    }
                }
                // The token string is built from the user id, and the expiry is simply 60 days
                // from now. The SDK gets both from Facebook.
                DateTime expires = DateTime.UtcNow.AddDays(60);
                AccessToken.CurrentAccessToken = new AccessToken("standin-token-" + userId, userId, expires, s_permissions.ToArray());
                SaveSession();
                StandInResult result = StandInResult.Ok(new Dictionary<string, object>
                {
                    { "user_id", userId },
                    { "access_token", AccessToken.CurrentAccessToken.TokenString },
                    { "expiration_timestamp", ((DateTimeOffset)expires).ToUnixTimeSeconds().ToString() },
                    { "granted_permissions", new List<object>(s_permissions) },
                    { "declined_permissions", new List<object>() }
                });
                result.AccessToken = AccessToken.CurrentAccessToken;
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            s_permissions.Clear();
            if (File.Exists(SessionPath))
            {
                File.Delete(SessionPath);
            }
        }

        /// <summary>
        /// formData is ignored, so a POST carries no body here. Like any method other than GET or
        /// DELETE, it is answered with an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            StandIn.Later.Call(() =>
            {
                StandInResult result = Graph(query, method); // answered (a DELETE done) with or without a callback
                callback?.Invoke(result);
            });
        }

        static StandInResult Graph(string query, HttpMethod method)
        {
            if (!IsLoggedIn)
            {
                return StandInResult.Failed("An active access token must be used to query information about the current user.");
            }
            string me = AccessToken.CurrentAccessToken.UserId;
            FacebookStandIn.Load();
            // The query string is dropped, so a fields= list has no effect and a person always
            // comes back with id, name, first_name and last_name. The Graph API returns only the
            // fields asked for.
            string path = query.Split('?')[0].Trim('/');
            string[] parts = path.Split('/');
            string who = parts[0] == "me" ? me : parts[0];
            if (method == HttpMethod.DELETE && parts.Length == 1)
            {
                // In the Graph API, deleting "requestId_userId" removes the request for that one
                // recipient. Here the whole kept request is removed, so its other recipients no
                // longer see it either.
                int removed = FacebookStandIn.Requests.RemoveAll(r => (string)r["id"] == path || path.StartsWith((string)r["id"] + "_", StringComparison.Ordinal));
                FacebookStandIn.Save();
                return removed > 0
                    ? StandInResult.Ok(new Dictionary<string, object> { { "success", true } })
                    : StandInResult.Failed("Unsupported delete request: " + path);
            }
            if (method != HttpMethod.GET)
            {
                return StandInResult.Failed("Unsupported " + method + " request: " + path);
            }
            Dictionary<string, object> person = who == me ? FacebookStandIn.Person(me, Setting("LANNODEX_FB_USER_NAME") ?? me)
                : FacebookStandIn.AllFriends().Find(f => (string)f["id"] == who);
            if (person == null)
            {
                return StandInResult.Failed("Unsupported get request: " + path);
            }
            if (parts.Length == 1)
            {
                return StandInResult.Ok(new Dictionary<string, object>(person));
            }
            switch (parts.Length == 2 ? parts[1] : null)
            {
                case "picture":
                    StandInResult picture = StandInResult.Ok(new Dictionary<string, object>());
                    picture.Texture = new Texture2D(50, 50) { name = "picture_" + who };
                    return picture;
                // The Graph API lists only friends who also use the app, and only with the
                // user_friends permission. This stub lists every configured friend, whatever
                // permissions were granted.
                case "friends" when who == me:
                    List<object> friends = new List<object>();
                    foreach (Dictionary<string, object> f in FacebookStandIn.AllFriends())
                    {
                        friends.Add(new Dictionary<string, object>(f));
                    }
                    return StandInResult.Ok(new Dictionary<string, object>
                    {
                        { "data", friends },
                        { "summary", new Dictionary<string, object> { { "total_count", (long)friends.Count } } }
                    });
                case "permissions" when who == me:
                    List<object> granted = new List<object>();
                    foreach (string p in s_permissions)
                    {
                        granted.Add(new Dictionary<string, object> { { "permission", p }, { "status", "granted" } });
                    }
                    return StandInResult.Ok(new Dictionary<string, object> { { "data", granted } });
                case "apprequests" when who == me:
                    List<object> requests = new List<object>();
                    foreach (Dictionary<string, object> r in FacebookStandIn.Requests)
                    {
                        if (((List<object>)r["to"]).Contains(me))
                        {
                            requests.Add(new Dictionary<string, object>(r));
                        }
                    }
                    return StandInResult.Ok(new Dictionary<string, object> { { "data", requests } });
                default:
                    return StandInResult.Failed("Unsupported get request: " + path);
            }
        }

        /// <summary>
        /// Every overload drops objectId and title, and filters and maxRecipients never limit the
        /// recipients. In the SDK's request dialog they do.
        /// </summary>
        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "",
            string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, actionType.ToString(), to, null, data, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, actionType.ToString(), null, excludeIds, data, callback);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, null, to, excludeIds, data, callback);
        }

        // Recipients: the given ids, else every friend (the friend picker with everyone chosen), minus excludeIds.
        static void SendRequest(string message, string actionType, IEnumerable<string> to, IEnumerable<string> excludeIds, string data,
            FacebookDelegate<IAppRequestResult> callback)
        {
            StandIn.Later.Call(() =>
            {
                if (!IsLoggedIn)
                {
                    callback?.Invoke(StandInResult.Failed("Not logged in"));
                    return;
                }
                List<string> recipients = new List<string>();
                if (to != null)
                {
                    recipients.AddRange(to);
                }
                else
                {
                    foreach (Dictionary<string, object> f in FacebookStandIn.AllFriends())
                    {
                        recipients.Add((string)f["id"]);
                    }
                }
                if (excludeIds != null)
                {
                    recipients.RemoveAll(id => new List<string>(excludeIds).Contains(id));
                }
                if (recipients.Count == 0)
                {
                    callback?.Invoke(StandInResult.WasCancelled());
                    return;
                }
                string me = AccessToken.CurrentAccessToken.UserId;
                string id = FacebookStandIn.Store(FacebookStandIn.Person(me, Setting("LANNODEX_FB_USER_NAME") ?? me), recipients, message, data, actionType);
                StandIn.Host.WriteLog("[Facebook] AppRequest " + id + " to " + string.Join(",", recipients) + ": " + message + " (" + data + ")");
                StandInResult result = StandInResult.Ok(new Dictionary<string, object>
                {
                    { "request", id },
                    { "to", string.Join(",", recipients) }
                });
                result.RequestID = id;
                result.To = recipients;
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// toId, linkCaption, picture and mediaSource are ignored, no dialog is shown, and the post
        /// id is made from the frame count. The SDK opens a share dialog, and the post id comes
        /// from Facebook.
        /// </summary>
        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            StandIn.Later.Call(() =>
            {
                if (!IsLoggedIn)
                {
                    callback?.Invoke(StandInResult.Failed("Not logged in"));
                    return;
                }
                StandIn.Host.WriteLog("[Facebook] FeedShare " + link + " \"" + linkName + "\" " + linkDescription);
                StandInResult result = StandInResult.Ok(new Dictionary<string, object> { { "id", "standin-post-" + Time.frameCount } });
                result.PostId = (string)result.ResultDictionary["id"];
                callback?.Invoke(result);
            });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            StandIn.Host.WriteLog("[Facebook] LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty)
                + (parameters != null ? " " + JsonConvert.SerializeObject(parameters) : string.Empty));
        }
    }
}
