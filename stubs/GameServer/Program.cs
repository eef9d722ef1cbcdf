// Starts the game-server replacement (see GameServer.cs) until standard input closes or the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace Lannodex.GameServer
{
    public static class Program
    {
        /// <summary>The server as the settings name it: LANNODEX_LAMBDA_URL, LANNODEX_LAMBDA_SECRET, LANNODEX_SERVER_DATA.</summary>
        public static GameServer Create()
        {
            string url = Environment.GetEnvironmentVariable("LANNODEX_LAMBDA_URL") ?? "http://127.0.0.1:8787";
            string data = Environment.GetEnvironmentVariable("LANNODEX_SERVER_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lannodex-server");
            return new GameServer(url, data, Path.Combine(AppContext.BaseDirectory, "cdn"), Environment.GetEnvironmentVariable("LANNODEX_LAMBDA_SECRET"));
        }

        public static int Main(string[] args)
        {
            var server = Create();
            server.Start();
            Console.WriteLine("game server on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
