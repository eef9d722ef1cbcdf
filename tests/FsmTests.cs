// The PlayMaker actions no scene's graph holds, run through the start's `fsm` command on the map's FSM object.
using System.IO;
using Lannodex.Start;
using QuameVio.Lannodex;
using StandIn;
using Xunit;

namespace Lannodex.Tests
{
    public class FsmTests : World
    {
        /// <summary>
        /// Boots, lets the host run one second, then edits the save service's player data before
        /// the Collection scene loads, so the map opens for a returning player whose highest
        /// completed index is the argument.
        /// </summary>
        void ReachMap(int highestLevelCompletedIndex)
        {
            BootGame();
            CollectionTests.MakeSonyInitializer();
            Host.Run(1f);
            // a returning player past the first-time steps (a new one's play-button FTUE locks input, a static)
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            player.highestLevelCompletedIndex = highestLevelCompletedIndex;
            player.smurfetteFtueLevelPlayed = true;
            player.completedFtues.Add("lannodex_initial_ftue_play_button");
            Run("scene " + CollectionScene.Name);
            Run("wait 6");
        }

        [Fact]
        public void FsmCommandPrintsTheEventAnActionSendsFromTheMapsData()
        {
            ReachMap(0);
            // Carriage returns are stripped so the exact match holds whatever line ending the
            // command writes; a dialogue id the map's data holds yields the yes event, and one it
            // lacks yields the no event.
            Assert.Equal("event yes\n", Run("fsm DoesDialogExistAction owner=CollectionController/FSM yesEvent=yes noEvent=no dialogueId=FoundHefty").Replace("\r", ""));
            Assert.Equal("event no\n", Run("fsm DoesDialogExistAction owner=CollectionController/FSM yesEvent=yes noEvent=no dialogueId=Nobody").Replace("\r", ""));
        }

        [Fact]
        public void FacebookConnectPopupOpensOnlyAfterTheFifthOrTwelfthLevelAndFinishesWhenClosed()
        {
            // With the conditions flag set, index 3 finishes at once and opens no popup. Index 4,
            // the fifth level completed, leaves the action running with the popup open until its
            // close button fires FINISHED.
            const string command = "fsm OpenFacebookPopupAction owner=CollectionController/FSM m_openOnlyOnSpecificConditions=true";
            ReachMap(3);
            Assert.Contains("event FINISHED", Run(command));
            Assert.Null(Host.Find("FacebookConnectPopup(Clone)"));

            LannodexSaveService.Instance.playerData.highestLevelCompletedIndex = 4;
            Assert.Contains("still running", Run(command));
            Assert.NotNull(Host.Find("FacebookConnectPopup(Clone)"));
            Assert.Contains("event FINISHED", Run("click FacebookConnectPopup(Clone)/closeButton"));
            Run("wait 1");
            Assert.Null(Host.Find("FacebookConnectPopup(Clone)"));
        }
    }
}
