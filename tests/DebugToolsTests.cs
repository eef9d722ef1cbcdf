// The debug tools (start/DebugTools.cs): the map's older start routine (scene "CollectionStarter") and the cinematic
// debug viewer the map's HUD opens, run through the start's commands.
using System.IO;
using Lannodex.Start;
using QuameVio.Lannodex;
using StandIn;
using Xunit;

namespace Lannodex.Tests
{
    public class DebugToolsTests : World
    {
        /// <summary>A new player past the age gate.</summary>
        void Boot()
        {
            BootGame();
            Run("wait 3");
            // The age gate takes its digits one click at a time, then OK; the waits let the gate
            // open, then close.
            Run("click Number2"); Run("click Number0"); Run("click OkayButton"); Run("wait 2");
        }

        [Fact]
        public void StarterShowsTheCollectedCharacterUntilTapped()
        {
            Boot();
            // level 1 won: its character waits to be awarded
            LannodexSaveService.Instance.playerData.highestLevelCompletedIndex = 0;
            LannodexSaveService.Instance.playerData.missionNpcNotYetAwarded = "Smurfette";
            // The wait lets the scene load and the starter run before the screen is read.
            Run("scene CollectionStarter"); Run("wait 6");
            Assert.Contains("m_bubbleIconImage [smurfette_bubble]", Run("screen"));
            Run("click MissionCompleteHud/m_button"); Run("wait 1");
            // After the tap the HUD is gone from the scene, not just hidden.
            Assert.Null(Host.Find("MissionCompleteHud"));
        }

        [Fact]
        public void CinematicDebugPlaysEveryCinematicThenCloses()
        {
            Boot();
            Run("scene " + CollectionScene.Name); Run("wait 6");
            CollectionHudManager hud = UnityEngine.Object.FindObjectOfType<CollectionHudManager>();
            // the HUD's handler of the About popup's DialogueDebugMenuRequested (which the About popup never raises)
            typeof(CollectionHudManager).GetMethod("HandleDialogueDebugMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(hud, null);
            Run("wait 2");
            // The debug viewer opens on the first cinematic's first line.
            Assert.Contains("m_dialogueIdText \"PapaMivilinFTUE\"", Run("screen"));

            var cinematics = UnityEngine.Resources.Load<CinematicDatabase>("CinematicDatabase");
            int lines = 0;
            foreach (CinematicData cinematic in cinematics.cinematicData)
                lines += cinematic.dialogueLines.Length;
            // The popup stays open through every line but the last, so one Space per line of every
            // cinematic in the database walks the whole set, and the last press closes it.
            for (int i = 0; i < lines - 1; i++)
            {
                Run("key Space");
                Assert.NotNull(Host.Find("CinematicDebugPopup(Clone)"));
            }
            Run("key Space"); Run("wait 2");
            Assert.Null(Host.Find("CinematicDebugPopup(Clone)"));
        }
    }
}
