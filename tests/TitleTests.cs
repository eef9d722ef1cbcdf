// The title's jobs from the start's boot: the title and its Play button after a cloud sync, the age gate, the
// local save and the cloud record across a restart, Play's scene for new and returning players, the title without a
// server, the refused signature, the merge rules, remote constants, CDN localization, the exit popup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Lannodex.Start;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.MultiData;
using QuameVio.ServerService;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lannodex.Tests
{
    public class TitleTests : World
    {
        // ---- helpers ----

        /// <summary>Points the game's server and CDN settings at `url` for one test and restores them after.</summary>
        sealed class Settings : IDisposable
        {
            /// <summary>
            /// Holds each variable's value from before the test, or null when it was unset, so
            /// Dispose can put it back. A name should appear only once per Settings, because a
            /// second entry would record the value the first one had just set.
            /// </summary>
            readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();

            public Settings(params (string name, string value)[] values)
            {
                foreach ((string name, string value) in values)
                {
                    // The old value has to be read before the new one is set, or the restore would
                    // bring back the test's own value.
                    m_saved[name] = Environment.GetEnvironmentVariable(name);
                    Environment.SetEnvironmentVariable(name, value);
                }
            }

            public void Dispose()
            {
                // Passing a null value back to SetEnvironmentVariable removes the variable, so
                // variables that were unset before the test end up unset again.
                foreach (KeyValuePair<string, string> kv in m_saved)
                    Environment.SetEnvironmentVariable(kv.Key, kv.Value);
            }
        }

        static LannodexSaveService Save { get { return LannodexSaveService.Instance; } }

        /// <summary>
        /// Counts an object as shown whenever Host.Find returns one, so a disabled or hidden object
        /// that Find still returns would also pass.
        /// </summary>
        static bool Shown(string name) { return Host.Find(name) != null; }

        /// <summary>Boots as the start does (after a reset; see Boot) and runs until the title shows Play.</summary>
        static void BootToPlay()
        {
            Boot();
            // Gives the boot up to 30 seconds to reach Play, which is longer than the 5-second
            // limits the individual tests use for syncing.
            Assert.True(Host.RunUntil(() => Shown("PlayButton"), 30f));
        }

        static void Boot()
        {
            BootGame();
        }

        static void Restart()
        {
            // The host is reset before booting again, so the next boot starts from scratch but
            // keeps whatever was written to disk and PlayerPrefs. The restart tests rely on
            // exactly that.
            Host.Reset();
            BootToPlay();
        }

        static void TypeAge(string digits)
        {
            // Presses one Number button per character, so "15" clicks Number1 and then Number5,
            // and then confirms with OkayButton.
            foreach (char c in digits)
                Run("click Number" + c);
            Run("click OkayButton");
            Run("wait 1");
        }

        static string ServerRecord(string playerId)
        {
            // Looks through every JSON file the test server keeps under DataPath/server/players.
            string[] files = Directory.GetFiles(Path.Combine(Host.DataPath, "server", "players"), "*.json");
            // Single throws unless exactly one file is named after the player id, so a missing
            // record fails the test here.
            return File.ReadAllText(files.Single(f => Path.GetFileNameWithoutExtension(f) == playerId));
        }

        static string Md5(string text)
        {
            // Writes each hash byte as two lowercase hex digits, so the 16-byte MD5 hash becomes a
            // 32-character string.
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // ---- jobs ----

        [Fact]
        public void TitleShowsSpinnerThenPlayAfterCloudSyncAndFacebookButtonOnceOldEnough()
        {
            StartServer();
            Boot();
            // Checked straight after Boot and before any frame runs, while the cloud sync is still
            // going: the spinner is up and Play is not there yet.
            Assert.True(Shown("TitleCanvas/LoadingIndicator"));
            Assert.False(Shown("PlayButton"));
            Assert.True(Host.RunUntil(() => Shown("PlayButton"), 5f));
            Assert.False(Shown("TitleCanvas/LoadingIndicator"));
            Assert.False(Save.isSyncingPlayerData);
            // The stored record containing a "playerid" key shows that the sync actually wrote
            // this player to the server.
            Assert.Contains("\"playerid\"", ServerRecord(Save.playerData.playerId));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Sony.SonyInitializer>());
            Assert.NotNull(LannodexDynamoDB.Instance);
            Assert.NotNull(TransactionalManager.instance);
            // One more frame runs before the Play label is read.
            Host.Frame();
            Assert.Equal("Play", Host.Find("PlayButton/Title_Play").GetComponent<Text>().text);

            // First run: the age gate is up and the Facebook button waits for an age.
            Assert.True(Shown("AgeGatePopup(Clone)"));
            // The button stays hidden until an age is entered. Entering 15 sets thirteenOrOver,
            // and then the button appears.
            Assert.False(Shown("FacebookButton"));
            TypeAge("15");
            Assert.False(Shown("AgeGatePopup(Clone)"));
            Assert.True(CoppaCompliance.thirteenOrOver);
            Assert.True(Shown("FacebookButton"));
        }

        [Fact]
        public void AgeGateKeepsThreeDigitsRefusesAnEmptyAgeAndHidesFacebookUnderThirteen()
        {
            StartServer();
            BootToPlay();
            InputField age = Host.Find("AgeInput").GetComponent<InputField>();
            Button okay = Host.Find("OkayButton").GetComponent<Button>();
            foreach (char c in "1000")
                Run("click Number" + c);
            // The fourth digit is dropped, so typing 1000 leaves "100" and the field holds at most
            // three digits.
            Assert.Equal("100", age.text);
            for (int i = 0; i < 3; i++)
                Run("click Backspace");
            Assert.Equal("", age.text);
            // After three backspaces the field is empty, OK can't be pressed, and clicking it
            // anyway leaves no age set and the gate still open.
            Assert.False(okay.interactable);
            Run("click OkayButton");
            Assert.False(CoppaCompliance.ageSet);
            Assert.True(Shown("AgeGatePopup(Clone)"));

            TypeAge("012");
            // The leading zero is parsed away, so "012" is stored as the integer 12. Because 12 is
            // under 13, the button stays hidden.
            Assert.Equal(12, PlayerPrefs.GetInt("AgeGateKey"));
            Assert.False(Shown("AgeGatePopup(Clone)"));
            Assert.False(Shown("FacebookButton"));

            // Next run: no age gate, still no Facebook button.
            Restart();
            // The stored age carries over the restart, so the gate isn't asked again and the
            // under-13 result still applies.
            Assert.False(Shown("AgeGatePopup(Clone)"));
            Assert.False(Shown("FacebookButton"));
        }

        [Fact]
        public void ProgressIsSavedLocallyAndOnTheServerAndRestoredAfterARestart()
        {
            StartServer();
            BootToPlay();
            // Running this FSM action credits the new-player coins. The expected 3000 appears as a
            // "NewGame" entry in the server record.
            Run("fsm AddNewPlayerCoinsMaybeAction");
            Assert.True(Host.RunUntil(() => !Save.isSyncingPlayerData, 5f));
            string playerId = Save.playerData.playerId;
            Assert.Equal(3000, Save.playerData.GetCoins());
            Assert.Contains("NewGame", ServerRecord(playerId));
            // The local save is kept under the "anonymousUser" id, which is the same file name the
            // local-save test later writes by hand.
            Assert.Equal("anonymousUser", PlayerPrefs.GetString(BaseSaveService<LannodexPlayerData>.currentUserIdKey));

            Restart();
            Assert.Equal(3000, Save.playerData.GetCoins());
            Assert.Equal(playerId, Save.playerData.playerId);

            // Without the local save the cloud record brings the coins back.
            Directory.Delete(Path.Combine(Host.DataPath, "SaveData"), true);
            Restart();
            Assert.Equal(3000, Save.playerData.GetCoins());
        }

        [Fact]
        public void PlayTakesANewPlayerToLevelZeroAndAReturningPlayerToTheCollection()
        {
            StartServer();
            BootToPlay();
            Run("click PlayButton");
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LannodexGameplay", 10f));
            // A new player's first Play goes to the gameplay scene and sets the first mission.
            Assert.Equal("FindSmurfette", Save.playerData.currentMissionId);

            // A returning player's progress comes from the cloud record.
            Save.playerData.highestLevelCompletedIndex = 4;
            Save.playerData.smurfetteFtueLevelPlayed = true;
            // The new progress is saved and the sync is waited for before the local folder is
            // deleted, so the server holds index 4 when the restart reloads from the cloud.
            Save.Save(true);
            Assert.True(Host.RunUntil(() => !Save.isSyncingPlayerData, 5f));
            Directory.Delete(Path.Combine(Host.DataPath, "SaveData"), true);
            Restart();
            Assert.Equal(4, Save.playerData.highestLevelCompletedIndex);
            Run("click PlayButton");
            // With progress set and the first level marked as played, Play goes to the Collection
            // scene instead of gameplay.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Collection", 10f));
        }

        [Fact]
        public void TitleComesUpWithoutTheServer()
        {
            // the settings point at a closed port (World)
            Boot();
            Assert.True(Host.RunUntil(() => Shown("PlayButton"), 5f));
            // A failed sync still has to clear isSyncingPlayerData, otherwise the title would wait
            // on it for good.
            Assert.False(Save.isSyncingPlayerData);
        }

        [Fact]
        public void MusicAndEffectsPlayAndTheirVolumesAreRemembered()
        {
            StartServer();
            BootToPlay();
            AudioClip music = Resources.Load<AudioClip>("Audio/TitleMusic"), pop = Resources.Load<AudioClip>("Audio/Pop");
            AudioManager.instance.PlayBackgroundMusic(music);
            Assert.True(AudioManager.instance.PlaySoundEffect(pop, out int id));
            Assert.True(AudioManager.instance.IsSoundEffectPlaying(id));
            Assert.Same(music, AudioManager.instance.GetActiveBackgroundMusic());
            AudioManager.instance.SetSoundEffectsVolume(0f);
            // Three seconds pass before the music volume changes, and then the playing music
            // source must report 0.5 within three decimal places.
            Run("wait 3");
            AudioManager.instance.SetBackgroundMusicVolume(0.5f);
            Assert.Equal(0.5f, AudioManager.instance.GetComponentsInChildren<AudioSource>().First(s => s.clip == music && s.isPlaying).volume, 3);
            Restart();
            // Both volumes survive a reset, so they are read back from storage on boot and not
            // kept in memory.
            Assert.Equal(0f, AudioManager.instance.sfxVolume);
            Assert.Equal(0.5f, AudioManager.instance.bgmVolume);
        }

        // ---- rules ----

        [Fact]
        public void ALoadedRecordWithAWrongSignatureIsRefused()
        {
            // The fake server reads this local each time it answers, so changing it to "right"
            // later changes the signature of the next reply.
            string signature = "wrong";
            var listener = new HttpListener();
            string url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
            // Each request is answered on a listener callback. The handler re-arms BeginGetContext
            // straight away so that later requests are also served.
            void Answer(IAsyncResult result)
            {
                HttpListenerContext context;
                // Once the listener is closed, EndGetContext throws, and the catch simply stops
                // the loop.
                try { context = listener.EndGetContext(result); listener.BeginGetContext(Answer, null); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // A save request gets an empty object. Any other request gets a record at level 7
                // with a time and signature field.
                string reply = context.Request.Url.AbsolutePath.EndsWith("setplayerdata") ? "{}"
                    : "{\"playerData\":{\"playerdata\":{\"highestLevelCompletedIndex\":7,\"placematPositions\":{\"npcs\":[{\"npcId\":\"PapaMivilin\"}]}}},\"time\":\"1765324800\",\"signature\":\""
                      + (signature == "right" ? Md5(SystemInfo.deviceUniqueIdentifier + "1765324800") : signature) + "\"}";
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            var log = new List<string>();
            Host.Log += log.Add;
            try
            {
                using (new Settings(("LANNODEX_LAMBDA_URL", url), ("LANNODEX_CDN_URL", url + "/cdn/")))
                {
                    BootToPlay();
                    Assert.Contains(log, l => l.Contains("Invalid signature"));
                    // The refused record is not used. The player keeps a fresh save's -1 instead
                    // of the server's 7.
                    Assert.Equal(-1, Save.playerData.highestLevelCompletedIndex);

                    signature = "right";
                    // A direct load against the same server, now sending the correct signature,
                    // succeeds and returns 7. That shows the refusal depended only on the
                    // signature.
                    var load = new LoadPlayerYieldable(LannodexDynamoDB.Instance, SystemInfo.deviceUniqueIdentifier, false);
                    Assert.True(Host.RunUntil(() => load.isDone, 5f));
                    Assert.True(load.isSuccessful);
                    Assert.Equal(7, load.playerData.highestLevelCompletedIndex);
                }
            }
            finally
            {
                Host.Log -= log.Add;
                // The listener is closed in finally so that the callback loop ends even if an
                // assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void MergeTakesTheFurthestProgressTheUnionOfCoinsAndListsAndTheLatestHearts()
        {
            StartServer();
            BootToPlay();
            LannodexPlayerData local = Save.GetNewSave(), remote = Save.GetNewSave();
            local.highestLevelCompletedIndex = 2;
            remote.highestLevelCompletedIndex = 9;
            remote.smurfetteFtueLevelPlayed = true;
            local.coinTransactions["NewGame"] = 3000;
            local.coinTransactions["a"] = 5;
            remote.coinTransactions["a"] = 50;
            remote.coinTransactions["b"] = -20;
            local.completedFtues.Add("x");
            remote.completedFtues.AddRange(new[] { "x", "y" });
            local.hearts = 1;
            local.heartReplenishStartTime = DateTimeOffset.UtcNow;
            remote.hearts = 4;
            remote.heartReplenishStartTime = DateTimeOffset.UtcNow.AddHours(-1);
            remote.timeOfInstall = local.timeOfInstall.AddDays(-3);

            // Calls the private instance method MergePlayerData by name, with local first and
            // remote second. Renaming it or changing its parameters breaks this test at Invoke.
            var merged = (LannodexPlayerData)typeof(LannodexSaveService).GetMethod("MergePlayerData", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Save, new object[] { local, remote });
            Assert.Equal(9, merged.highestLevelCompletedIndex);
            Assert.True(merged.smurfetteFtueLevelPlayed);
            // The total is 3000 + 5 - 20 = 2985. The keys are merged as a union, but the shared
            // key "a" keeps local's 5 rather than remote's 50.
            Assert.Equal(3000 + 5 - 20, merged.GetCoins());
            // The completed lists are combined without duplicates: local x and remote x, y give x,
            // y.
            Assert.Equal(new[] { "x", "y" }, merged.completedFtues);
            // Local's heart timer started later, so its count of 1 wins over remote's 4.
            Assert.Equal(1, merged.hearts);
            // Remote was installed three days earlier, and the merged record keeps that earlier
            // install time.
            Assert.Equal(remote.timeOfInstall, merged.timeOfInstall);
        }

        [Fact]
        public void LocalSaveRoundTripsItsVersionedEntryAndAnUnreadableFileGivesANewSave()
        {
            var saver = new LocalSaver<LannodexPlayerData>();
            var data = new LannodexPlayerData { highestLevelCompletedIndex = 3 };
            data.coinTransactions["NewGame"] = 3000;
            Assert.False(saver.HasSaveData("someone"));
            saver.Save("someone", data);
            Assert.True(saver.HasSaveData("someone"));
            string file = Path.Combine(Host.DataPath, "SaveData", "someone.json");
            // Spaces are stripped first, so the check only depends on the version entry and not on
            // how the JSON is formatted.
            Assert.Contains("\"version\":\"0.3\"", File.ReadAllText(file).Replace(" ", ""));
            LannodexPlayerData loaded = saver.Load("someone");
            Assert.Equal(3, loaded.highestLevelCompletedIndex);
            Assert.Equal(3000, loaded.GetCoins());

            // A file that contains only a version has no player data. Booting over it gives a new
            // save with 5 hearts and index -1.
            File.WriteAllText(Path.Combine(Host.DataPath, "SaveData", "anonymousUser.json"), "{\"version\":\"0.3\"}");
            StartServer();
            BootToPlay();
            Assert.Equal(5, Save.playerData.hearts);
            Assert.Equal(-1, Save.playerData.highestLevelCompletedIndex);
        }

        [Fact]
        public void RemoteConstantsOverrideTheDefaultsThenConstantsLoaded()
        {
            FieldInfo ints = typeof(GameConstants).GetField("ints", BindingFlags.Static | BindingFlags.NonPublic);
            // Reads GameConstants' private static int table directly. This captures HEART_COST's
            // default before the remote values load and makes it possible to restore a value
            // afterwards.
            var values = (Dictionary<string, int>)ints.GetValue(null);
            int heartCost = values["HEART_COST"];
            string file = Path.Combine(DataFolder, "swrve.json");
            // The remote file changes NEW_USER_COINS and adds a coin pack but says nothing about
            // HEART_COST, so that constant should keep its default.
            File.WriteAllText(file, "{\"NEW_USER_COINS\":{\"NEW_USER_COINS\":\"500\"},\"COINPACK1\":{\"sku\":\"coinpack1\",\"amount\":\"1500\"}}");
            StartServer();
            using (new Settings(("LANNODEX_SWRVE_RESOURCES", file)))
            {
                try
                {
                    bool loaded = false;
                    Action onLoaded = () => loaded = true;
                    GameConstants.ConstantsLoadedEvent += onLoaded;
                    BootToPlay();
                    // The handler is removed after boot so that later boots don't keep writing to
                    // this test's local.
                    GameConstants.ConstantsLoadedEvent -= onLoaded;
                    Assert.True(loaded && GameConstants.ConstantsLoaded);
                    Assert.Equal(500, GameConstants.GetInt("NEW_USER_COINS"));
                    Assert.Equal(heartCost, GameConstants.GetInt("HEART_COST"));
                    // The full store id ending in coinpack1 resolves to the pack whose sku is
                    // coinpack1, which gives 1500 coins.
                    Assert.Equal(1500, GameConstants.GetCoinQuantityForIap("com.telbetra.smurfslostvillage.coinpack1"));
                }
                finally
                {
                    // The table is static and shared between tests, so NEW_USER_COINS is put back
                    // to 3000 even when an assertion fails.
                    values["NEW_USER_COINS"] = 3000;
                }
            }
        }

        [Fact]
        public void TheCdnsLocalizationIsDownloadedAndReplacesTheShippedText()
        {
            string cdn = Path.Combine(DataFolder, "cdn");
            Directory.CreateDirectory(cdn);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "cdn", "TOC.json"), Path.Combine(cdn, "TOC.json"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "cdn", "ApprovalLocalization.csv"), Path.Combine(cdn, "ApprovalLocalization.csv"));
            // Only the Play text is changed. The quotes keep the comma inside the CSV value, so
            // the text is read as "Go, go!".
            File.WriteAllText(Path.Combine(cdn, "Localization.csv"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cdn", "Localization.csv")).Replace("Title_Play,Play", "Title_Play,\"Go, go!\""));
            StartServer(cdn);
            try
            {
                BootToPlay();
                Assert.True(Host.RunUntil(() => DownloadManager.Instance.GetLocalPath("Localization.csv") != null, 10f));
                // The downloaded file is stored under DataPath/Downloads.
                Assert.Equal(Path.Combine(Host.DataPath, "Downloads", "Localization.csv"), DownloadManager.Instance.GetLocalPath("Localization.csv"));
                // CdnRefresh has to run after the download. After that, both GetText and the Play
                // label show the CDN text.
                Localization.CdnRefresh();
                Assert.Equal("Go, go!", Localization.GetText("Title_Play"));
                Assert.Equal("Go, go!", Host.Find("PlayButton/Title_Play").GetComponent<Text>().text);
            }
            finally
            {
                // Runs Localization's private static SetupKeys by reflection, even when the test
                // fails. Its name and its two string parameters must match, or Invoke throws.
                typeof(Localization).GetMethod("SetupKeys", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "", "" });
            }
        }

        [Fact]
        public void BackOnTheTitleAsksToQuitCancelClosesConfirmQuits()
        {
            var log = new List<string>();
            Host.Log += log.Add;
            StartServer();
            try
            {
                BootToPlay();
                // Entering an adult age closes the age gate first, so Escape reaches the title.
                TypeAge("20");
                Run("key Escape");
                Run("wait 1");
                Assert.True(Shown("ExitPopup(Clone)"));
                Assert.Equal("Quit?", Host.Find("ExitPopup(Clone)/Exit_Title").GetComponent<Text>().text);
                Run("click CancelButton");
                Run("wait 1");
                Assert.False(Shown("ExitPopup(Clone)"));
                // Cancel closes the popup without logging a quit.
                Assert.DoesNotContain("Application.Quit", log);
                Run("key Escape");
                Run("wait 1");
                // The test requires Commands.Run to report false for the confirm click, while the
                // log still records Application.Quit.
                Assert.False(Commands.Run("click ConfirmButton", new StringWriter()));
                Assert.Contains("Application.Quit", log);
            }
            finally
            {
                Host.Log -= log.Add;
            }
        }
    }
}
