// The program's start: the host's part of what Unity did on the phone. It registers the scene and prefab
// builders, boots the game (the [RuntimeInitializeOnLoadMethod] methods and the first scene), then reads typed
// commands from standard input, one a line, and runs frames of 1/30 s.
using System;
using System.Globalization;
using System.IO;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    public static class Program
    {
        public const string FirstScene = "LannodexTitle";

        public static int Main(string[] args)
        {
            Settings();
            try
            {
                GameServer.Program.Create().Start();
            }
            catch (System.Net.HttpListenerException e)
            {
                Console.WriteLine("game server not started: " + e.Message);
            }
            Boot();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    if (!Commands.Run(line, Console.Out))
                        break;
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("bad command: " + e.Message);
                }
            }
            Host.Quit();   // the application quits: OnApplicationQuit to every live component
            return 0;
        }

        /// <summary>Points the game's server and CDN settings at the replacement on this machine unless set.</summary>
        public static void Settings()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANNODEX_LAMBDA_URL")))
                Environment.SetEnvironmentVariable("LANNODEX_LAMBDA_URL", "http://127.0.0.1:8787");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANNODEX_CDN_URL")))
                Environment.SetEnvironmentVariable("LANNODEX_CDN_URL", Environment.GetEnvironmentVariable("LANNODEX_LAMBDA_URL").TrimEnd('/') + "/cdn/");
        }

        /// <summary>Registers every builder and boots the game into its first scene, as the phone did.</summary>
        public static void Boot()
        {
            Builders.RegisterAll();
            Host.Boot(FirstScene, System.Reflection.Assembly.Load("Lannodex"));
            Host.Frame();
        }
    }
}
