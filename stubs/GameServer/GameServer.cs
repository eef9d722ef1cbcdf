// Replacement for the game's server and CDN (a plain stand-in, not the publisher's backend): a small HTTP server on
// 127.0.0.1 that stores what the game sends in a folder of JSON files and serves the CDN files it holds.
// Endpoints are LannodexDynamoDB's: player data (by player id or Facebook id), gifts, challenge scores and ranks;
// and /push, the push service's, whose pushes to friends' phones are kept in pushes.txt.
// Requests and replies are signed as the game signs them: md5(id + secret + time), the secret from a setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Lannodex.GameServer
{
    public class GameServer
    {
        readonly string m_dataFolder;
        readonly string m_cdnFolder;
        readonly string m_secret;
        readonly HttpListener m_listener = new HttpListener();
        readonly object m_lock = new object();

        public string Url { get; }

        public GameServer(string url, string dataFolder, string cdnFolder, string secret)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            m_dataFolder = dataFolder;
            m_cdnFolder = cdnFolder;
            m_secret = secret ?? "";
            Directory.CreateDirectory(Path.Combine(m_dataFolder, "players"));
            m_listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            m_listener.Start();
            m_listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            m_listener.Close();
        }

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.EndGetContext(result);
                m_listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            byte[] reply;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/prod/"))
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (m_lock)
                    {
                        reply = Encoding.UTF8.GetBytes(Handle(path.Substring(6), JObject.Parse(body)).ToString(Newtonsoft.Json.Formatting.None));
                    }
                }
                else if (path == "/push")
                {
                    // the push service (the server sends it on with Swrve's push key to friends' phones): each push is kept in a file
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (m_lock)
                    {
                        File.AppendAllText(Path.Combine(m_dataFolder, "pushes.txt"), body + "\n");
                    }
                    reply = Encoding.UTF8.GetBytes("{}");
                }
                else if (path.StartsWith("/cdn/"))
                {
                    reply = Cdn(path.Substring(5), out status);
                }
                else
                {
                    status = 404;
                    reply = Encoding.UTF8.GetBytes("not found");
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = Encoding.UTF8.GetBytes("{\"errorMessage\":\"500 " + e.Message.Replace("\"", "'") + "\"}");
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        JObject Handle(string endpoint, JObject body)
        {
            JObject data = body["playerData"] as JObject ?? body;
            string time = (string)data["time"];
            switch (endpoint)
            {
                case "setplayerdata":
                    if (!Signed(body, (string)data["playerid"], time))
                        return Refused();
                    Write(PlayerFile((string)data["playerid"]), data);
                    return new JObject();
                case "getplayerdata":
                case "getplayerdatabyfacebookid":
                    string id = endpoint == "getplayerdata" ? (string)data["playerid"] : (string)data["facebookId"];
                    if (!Signed(body, id, time))
                        return Refused();
                    JObject record = endpoint == "getplayerdata" ? Read(PlayerFile(id)) : Players().FirstOrDefault(p => (string)p["facebookId"] == id);
                    if (record == null)
                        return new JObject { ["errorMessage"] = "404: no record for " + id };
                    return Signed(new JObject { ["playerData"] = record }, id);
                case "givegifttoplayer":
                    string to = (string)body["playerid"];
                    if ((string)body["signature"] != Md5(m_secret + time + (string)body["units"] + (string)body["quantity"] + to))
                        return Refused();
                    JObject gifts = Read(GiftFile(to)) ?? new JObject { ["gifts"] = new JArray() };
                    ((JArray)gifts["gifts"]).Add(new JObject { ["analyticsCode"] = "gift", ["description"] = "gift", ["gift"] = new JObject { ["quantity"] = (string)body["quantity"], ["unit"] = (string)body["units"] } });
                    Write(GiftFile(to), gifts);
                    return new JObject();
                case "getgiftsforplayer":
                    string player = (string)body["playerid"];
                    if (!Signed(body, player, time))
                        return Refused();
                    JArray list = (JArray)(Read(GiftFile(player)) ?? new JObject { ["gifts"] = new JArray() })["gifts"];
                    File.Delete(GiftFile(player));
                    int total = list.Sum(g => (int)g["gift"]["quantity"]);
                    string now = Now();
                    return new JObject { ["gifts"] = list, ["time"] = now, ["signature2"] = Md5(player + total + m_secret + now) };
                case "setchallengescoreforplayer":
                    if (!Signed(body, (string)data["playerid"], time))
                        return Refused();
                    JObject scores = Scores((string)data["challengeid"]);
                    scores[(string)data["playerid"]] = new JObject { ["playerId"] = data["playerid"], ["playerName"] = data["playerName"], ["facebookid"] = data["facebookid"], ["playerScore"] = int.Parse((string)data["score"]) };
                    Write(ScoreFile((string)data["challengeid"]), scores);
                    return new JObject { ["result"] = "ok" };
                case "getchallengetopnplayers":
                    if (!Signed(body, (string)data["challengeid"], time))
                        return Refused();
                    var ranked = Ranked(Scores((string)data["challengeid"]));
                    return new JObject { ["players"] = new JArray(ranked.Select((p, i) => new JObject { ["playerId"] = p["playerId"], ["playerRank"] = i + 1, ["playerScore"] = p["playerScore"], ["crownCount"] = Crowns((string)p["playerId"], (string)data["challengeid"]), ["playerName"] = p["playerName"], ["facebookid"] = p["facebookid"] ?? "" })) };
                case "getchallengerankforplayer":
                    if (!Signed(body, (string)data["playerid"], time))
                        return Refused();
                    var all = Ranked(Scores((string)data["challengeid"]));
                    int rank = all.FindIndex(p => (string)p["playerId"] == (string)data["playerid"]);
                    if (rank < 0)
                        return new JObject { ["errorMessage"] = "404: no score" };
                    return new JObject { ["playerRank"] = rank + 1, ["playerScore"] = all[rank]["playerScore"], ["totalCrowns"] = Crowns((string)data["playerid"], (string)data["challengeid"]), ["playerName"] = all[rank]["playerName"] };
                default:
                    return new JObject { ["errorMessage"] = "404: no endpoint " + endpoint };
            }
        }

        byte[] Cdn(string file, out int status)
        {
            string path = Path.GetFullPath(Path.Combine(m_cdnFolder, file));
            status = 200;
            if (!path.StartsWith(Path.GetFullPath(m_cdnFolder)) || !File.Exists(path))
            {
                status = 404;
                return Encoding.UTF8.GetBytes("not found");
            }
            if (file == "TOC.json")
                return Encoding.UTF8.GetBytes(File.ReadAllText(path).Replace("{cdn}", Url + "cdn/"));
            return File.ReadAllBytes(path);
        }

        bool Signed(JObject body, string id, string time)
        {
            return id != null && time != null && (string)body["signature"] == Md5(id + m_secret + time);
        }

        JObject Signed(JObject reply, string id)
        {
            string now = Now();
            reply["time"] = now;
            reply["signature"] = Md5(id + m_secret + now);
            return reply;
        }

        static JObject Refused()
        {
            return new JObject { ["errorMessage"] = "403: invalid signature" };
        }

        List<JObject> Ranked(JObject scores)
        {
            return scores.Properties().Select(p => (JObject)p.Value).OrderByDescending(p => (int)p["playerScore"]).ToList();
        }

        // The crowns of the other (ended) challenges: one for each where the player ranks 1-100, as the game's
        // ChallengeManager.GetNumberOfCrownsBasedOnRank gives without configured rewards.
        int Crowns(string playerId, string challengeId)
        {
            return Directory.GetFiles(m_dataFolder, "challenge-*.json").Where(f => f != ScoreFile(challengeId))
                .Count(f => Ranked(Read(f)).Take(100).Any(p => (string)p["playerId"] == playerId));
        }

        JObject Scores(string challengeId)
        {
            return Read(ScoreFile(challengeId)) ?? new JObject();
        }

        IEnumerable<JObject> Players()
        {
            return Directory.GetFiles(Path.Combine(m_dataFolder, "players"), "*.json").Select(Read);
        }

        string PlayerFile(string id) { return Path.Combine(m_dataFolder, "players", Safe(id) + ".json"); }
        string GiftFile(string id) { return Path.Combine(m_dataFolder, "gifts-" + Safe(id) + ".json"); }
        string ScoreFile(string id) { return Path.Combine(m_dataFolder, "challenge-" + Safe(id) + ".json"); }

        static string Safe(string id)
        {
            return string.Concat((id ?? "").Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_'));
        }

        static JObject Read(string file)
        {
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        static void Write(string file, JObject value)
        {
            File.WriteAllText(file, value.ToString());
        }

        static string Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        static string Md5(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }
}
