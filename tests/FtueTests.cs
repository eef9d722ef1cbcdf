// A new player's first minutes from the start: level 0 rescues Smurfette, the map's dialogue and unlock, the play-button
// FTUE, then the first Play from the map, whose tutorial (Resources/FtueData.json) lets the shot through and unlocks input.
using System.IO;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>
    /// Only one run through this flow, since the input lock and the tutorial depend on every
    /// earlier step.
    /// </summary>
    public class FtueTests : World
    {
        static string Front
        {
            // Keeps "(Clone)" in the name; null when no popup is active or it isn't a Component.
            get { return (NewPopupService.Instance.activePopup as Component)?.name; }
        }

        [Fact]
        public void NewPlayersFirstPlayFromTheMapShowsItsTutorialAndShoots()
        {
            BootGame();
            Run("wait 4");
            Run("click Number2"); Run("click Number0"); Run("click OkayButton");
            Run("click PlayButton");
            Run("wait 6");
            // One straight-up shot wins level 0.
            Run("press 540 288"); Run("drag 540 1500"); Run("release 540 1500");
            Run("wait 8");
            Assert.Equal("Smurfette", LannodexSaveService.Instance.playerData.missionNpcNotYetAwarded);
            Assert.Null(Host.Find("MissionTallyPopup(Clone)/m_regularButtonsParent/m_playButton")); // Smurfette is collected on the map
            Run("click MissionTallyPopup(Clone)/m_collectButtonParent/m_collectButton");
            Run("wait 10");

            // Smurfette's dialogue and unlock, then the play-button FTUE, which locks input to Play
            Assert.Equal("CinematicPopup(Clone)", Front);
            Assert.Contains("m_leftCharacterNameText \"Smurfette\"", Run("screen"));
            Run("tap 540 960"); Run("wait 2");
            Assert.Contains("m_rightCharacterNameText \"Papa\"", Run("screen"));
            Run("tap 540 960"); Run("wait 2");
            Assert.Contains("m_mivilinBubbleImage [smurfette_bubble]", Run("screen"));
            Run("click m_unlockButton");
            Run("wait 6");
            Assert.Equal("PressPlayFTUE(Clone)", Front);
            // While the play-button FTUE is in front, Play is the only input allowed.
            Assert.Equal(InputLocker.Inputs.PLAY_LEVEL, InputLocker.allowedInputs);
            Run("click PressPlayFTUE(Clone)/confirmButton");
            Run("wait 8");
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 4");

            // level 1's tutorial lets the shot through; the shot closes it and frees every input
            Assert.Contains("Body \"Drag to aim, release to shoot. Three of a colour pop.\"", Run("screen"));
            LannodexBubbleShooter shooter = Object.FindObjectOfType<LannodexBubbleShooter>();
            // One bubble is spent by the shot: 3 becomes 2.
            Assert.Equal(3, shooter.BubbleQueue.bubbleCount);
            Run("press 540 288"); Run("drag 100 1800"); Run("release 100 1800");
            Run("wait 4");
            Assert.Equal(2, shooter.BubbleQueue.bubbleCount);
            Assert.True(InputLocker.AllInputAllowed);
            Assert.DoesNotContain("FtueOnePanelPopup(Clone)", Run("screen"));
        }
    }
}
