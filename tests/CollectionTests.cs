// The collection map ("Collection" scene): one test a job through the start's commands, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using Lannodex.Start;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    public class CollectionTests : World
    {
        readonly List<string> m_log = new List<string>();
        readonly StringWriter m_output = new StringWriter();

        public CollectionTests()
        {
            Host.Log += m_log.Add;
        }

        /// <summary>Boots, makes the SonyInitializer boot object if the title scene did not, loads the map.</summary>
        void ReachMap(Action<LannodexPlayerData> player = null)
        {
            Program.Settings();
            Program.Boot();
            MakeSonyInitializer();
            Host.Run(1f);
            player?.Invoke(LannodexSaveService.Instance.playerData);
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
        }

        /// <summary>The title scene's boot object (branch "title") if no scene made it: only what the map's code reads.</summary>
        internal static void MakeSonyInitializer()
        {
            if (UnityEngine.Object.FindObjectOfType<Sony.SonyInitializer>() != null)
                return;
            var go = new GameObject("SonyInitializer");
            new GameObject("Swrve").AddComponent<SwrveComponent>().transform.SetParent(go.transform);
            go.AddComponent<Sony.SonyLog>();
            go.AddComponent<GameConstants>();
            go.AddComponent<Sony.Analytics>();
            go.AddComponent<Sony.Advertising>();
            go.AddComponent<Sony.SonyUtility>();
            go.AddComponent<Sony.Deeplinks>();
            go.AddComponent<Sony.IapVerification>();
            go.AddComponent<Sony.IAM>();
            go.AddComponent<Sony.LocalNotifications>();
            go.AddComponent<Sony.SonyInitializer>();
        }

        void Run(string command)
        {
            Assert.True(Commands.Run(command, m_output));
        }

        string Screen()
        {
            m_output.GetStringBuilder().Clear();
            Run("screen");
            return m_output.ToString();
        }

        [Fact]
        public void ReachTheMap()
        {
            ReachMap(p => p.highestLevelCompletedIndex = 2);
            string screen = Screen();
            File.WriteAllText("/tmp/lx/coll-screen.txt", screen + "\n----\n" + string.Join("\n", m_log));
            Assert.Contains("m_levelText \"4\"", screen);
        }
    }
}
