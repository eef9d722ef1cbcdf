// Test helper: every test starts from an empty stand-in world with its own data folder; tests run one at a time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuameVio.Lannodex;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannodex.Tests
{
    public abstract class World : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and sees no
        /// other test's files.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lannodex-test-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            Directory.CreateDirectory(DataFolder);
            Host.DataPath = DataFolder;
            // no game server unless the test starts its own: not whatever else listens on the start's default port
            Environment.SetEnvironmentVariable("LANNODEX_LAMBDA_URL", "http://127.0.0.1:1");
            Environment.SetEnvironmentVariable("LANNODEX_CDN_URL", "http://127.0.0.1:1/cdn/");
            Host.Reset();
            ForgetEvents();
            s_output = new StringWriter();
        }

        /// <summary>The timed events' managers keep their CDN databases and active event in statics, once per process, and
        /// the game initializer its level configuration: a test would leave them for the next, so every test starts
        /// without them, as a fresh process does.</summary>
        static void ForgetEvents()
        {
            foreach ((Type type, string field) in new[] { (typeof(SeasonalEventManager), "m_seasonalEventDatabase"), (typeof(ActiveSeasonalEvent), "seasonalEventData"),
                (typeof(ChallengeManager), "m_challengeModeDatabase"), (typeof(ActiveChallengeData), "challengeData"),
                (typeof(QuameVio.MinimapEvent.MinimapEventManager), "m_minimapEventDatabase"), (typeof(UnlimitedHeartsEventManager), "s_unlimitedHeartsEventDatabase"),
                (typeof(QuameVio.BubbleShooter.BaseGameInitializer), "s_levelConfiguration") })
                type.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            QuameVio.BubbleShooter.InputLocker.Reset();
        }

        /// <summary>Boots as the start does. A phone boots once per process: after a reset, the popup service's static
        /// Instance (an interface, so no Unity null rule) is forgotten and Facebook initialized again, as in a new process.</summary>
        protected static void BootGame()
        {
            // The setter is not public, so GetSetMethod needs true to find it.
            typeof(QuameVio.Popups.NewPopupService).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
            FbService.instance.InitService();
            Lannodex.Start.Program.Settings();
            Lannodex.Start.Program.Boot();
        }

        /// <summary>The start's output of this test (tests run one at a time): a command's later prints (an FSM action
        /// left running) land in it too.</summary>
        static StringWriter s_output = new StringWriter();

        /// <summary>Runs one of the start's commands, as typed; what it printed meanwhile.</summary>
        protected static string Run(string command)
        {
            // Clearing first makes the return hold only this command's output and whatever prints
            // after it.
            s_output.GetStringBuilder().Clear();
            // A command that returns false fails the test; where false is expected, call
            // Commands.Run directly.
            Assert.True(Lannodex.Start.Commands.Run(command, s_output));
            return s_output.ToString();
        }

        /// <summary>What the start's `screen` prints.</summary>
        protected static string Screen()
        {
            return Run("screen");
        }

        /// <summary>The game-server replacement this test started (StartServer), if any.</summary>
        protected GameServer.GameServer Server { get; private set; }

        /// <summary>The game-server replacement on a free port with the CDN folder `cdn` (the build's by default), and the
        /// settings pointing at it; it stops with the test.</summary>
        protected void StartServer(string cdn = null)
        {
            string url = "http://127.0.0.1:" + FreePort();
            Server = new GameServer.GameServer(url, Path.Combine(DataFolder, "server"), cdn ?? Path.Combine(AppContext.BaseDirectory, "cdn"), "");
            Server.Start();
            // The URLs are set after Start, so the boot only ever sees an address that is
            // listening.
            Environment.SetEnvironmentVariable("LANNODEX_LAMBDA_URL", url);
            Environment.SetEnvironmentVariable("LANNODEX_CDN_URL", url + "/cdn/");
        }

        /// <summary>A port nothing on this machine listens on now.</summary>
        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port is free again once this returns, and something else could bind it before
            // the caller does.
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Server is null when the test started none.
            Server?.Stop();
            Host.Reset();
            // The recursive delete removes the server records and saves together with the folder.
            Directory.Delete(DataFolder, true);
        }
    }
}
