// The gameplay jobs from the start's commands (a level played as a player plays it), then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    using BubbleShooter = QuameVio.BubbleShooter.BubbleShooter;

    /// <summary>
    /// xUnit creates a new instance of this class for each test and disposes it afterwards, so
    /// m_log holds only the lines logged while that one test ran.
    /// </summary>
    public class GameplayTests : World, IDisposable
    {
        /// <summary>
        /// Collects every line passed to Host.Log; tests search it for scene-load lines such as
        /// "Loading levelName Collection", which are not visible on screen.
        /// </summary>
        readonly StringWriter m_log = new StringWriter();

        public GameplayTests()
        {
            // Hooked in the constructor, before any boot or scene load, so lines from booting the
            // game are captured too.
            Host.Log += OnLog;
        }

        void OnLog(string line) { m_log.WriteLine(line); }

        /// <summary>
        /// Unhooks OnLog before World's own disposal, so the writer of a finished test stops
        /// receiving log lines.
        /// </summary>
        void IDisposable.Dispose()
        {
            Host.Log -= OnLog;
            base.Dispose();
        }

        /// <summary>Boots, sets the level configuration as the title (level 0: index -1) or the map does, loads the scene.</summary>
        LannodexBubbleShooter Play(int levelIndex)
        {
            // The configuration must be set after booting and before the "scene" command, so the
            // scene reads these values when it loads.
            BootGame();
            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
            Run("scene " + GameplayScene.SceneName);
            // One second lets the scene start its objects; FindObjectOfType returns null if no
            // LannodexBubbleShooter is present.
            Run("wait 1");
            return UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
        }

        void Shoot(int x, int y)
        {
            // On the 1080x1920 screen, press at (540, 288) starts the aim, and the release point
            // sets the direction. For example, (540, 1500) aims straight up from the press point.
            Run("press 540 288");
            Run("drag " + x + " " + y);
            Run("release " + x + " " + y);
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            // Waits up to one second for the machine to leave "Wait For Shot", so the next wait
            // cannot return before the shot starts. A shot that is not fired never leaves the
            // state, and this wait simply times out.
            Host.RunUntil(() => Fsm(shooter) != "Wait For Shot", 1f);
            // Waits up to ten seconds for the shot to settle: ready for the next shot, or the game
            // over, won or lost.
            Host.RunUntil(() => Fsm(shooter) == "Wait For Shot" || shooter.GameIsOver || Fsm(shooter) == "Win" || Fsm(shooter) == "Lose", 10f);
        }

        /// <summary>
        /// Reads the active state name of the PlayMakerFSM on the shooter's object; the tests step
        /// through gameplay by these state names.
        /// </summary>
        static string Fsm(BubbleShooter shooter) { return shooter.GetComponent<PlayMakerFSM>().ActiveStateName; }

        [Fact]
        public void Level0WinsWithOneShotStraightUp()
        {
            // Index -1 is level 0 as the title starts it. It goes straight to "Wait For Shot"
            // without a level info popup.
            LannodexBubbleShooter shooter = Play(-1);
            Assert.NotNull(shooter);
            Assert.Equal("Wait For Shot", Fsm(shooter));
            Assert.Equal(21, shooter.Board.GetSize());
            Run("press 540 288");
            Run("drag 540 1500");
            Run("release 540 1500");
            Run("wait 3");
            Assert.Equal(0, shooter.Board.GetSize());
            Run("wait 5");
            // lastLevelCompleted holds the index of the level just won, here 0 for level 0.
            Assert.Equal(0, LannodexSaveService.Instance.playerData.lastLevelCompleted);
            Assert.Contains("MissionTallyPopup(Clone)", Run("screen"));
            Run("click MissionTallyPopup(Clone)/m_collectButtonParent/m_collectButton"); // Smurfette, rescued here, is collected on the map
            Run("wait 1");
            Assert.Equal("Smurfette", LannodexSaveService.Instance.playerData.missionNpcNotYetAwarded);
            // The collect button leaves gameplay for the Collection scene, and that is seen only
            // in the log.
            Assert.Contains("Loading levelName Collection", m_log.ToString());
        }

        [Fact]
        public void TallyShowsTheDailyGiftBadge()
        {
            Play(-1);
            // Setting the last daily gift three days back makes a gift due, and the tally popup's
            // badge is expected to show it.
            LannodexSaveService.Instance.playerData.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-3);
            Shoot(540, 1500);
            // Eight seconds covers the win sequence and the opening of the tally popup.
            Run("wait 8");
            Assert.Contains("MissionTallyPopup(Clone)", Run("screen"));
            Assert.NotNull(Host.Find("MissionTallyPopup(Clone)/m_alertBadgeObject"));
        }

        /// <summary>
        /// Returns the texture shown by the SpriteRenderer on the object named "Background".
        /// </summary>
        static Texture2D Background() { return Host.Find("Background").GetComponent<SpriteRenderer>().sprite.texture; }

        [Fact]
        public void EachLevelsBackgroundComesFromTheDownloadedBundle()
        {
            // Files under DataFolder/Downloads, listed in CdnFileTimestamps below, are what the
            // game treats as downloaded content.
            string downloads = Path.Combine(DataFolder, "Downloads");
            Directory.CreateDirectory(downloads);
            string level = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "LevelData", "level_901.json"));
            // Both levels are copies of level_901 that differ only in Location. Level index 97
            // loads level_98CONTROL.txt and index 98 loads level_99CONTROL.txt, one above the
            // index, as with "Level " + (levelIndex + 1) below.
            File.WriteAllText(Path.Combine(downloads, "level_98CONTROL.txt"), level.Replace("\"Location\": \"\"", "\"Location\": \"Mivilin Village\""));
            File.WriteAllText(Path.Combine(downloads, "level_99CONTROL.txt"), level.Replace("\"Location\": \"\"", "\"Location\": \"Gargamel's Castle\""));
            // The background bundle file is written empty; it is listed with the two levels in the
            // timestamps that follow.
            File.WriteAllText(Path.Combine(downloads, "bgtextures.Android.sd"), "");
            // Each file name maps to a timestamp, which is how these three files are recorded as
            // downloaded.
            PlayerPrefs.SetString("CdnFileTimestamps", "{\"level_98CONTROL.txt\":1,\"level_99CONTROL.txt\":1,\"bgtextures.Android.sd\":1}");

            Play(97);
            // A background that is not the Resources texture for the level's location shows that
            // it came from the downloaded bundle.
            Assert.NotSame(Resources.Load<Texture2D>("Backgrounds/MivilinVillage"), Background());
            BaseGameInitializer.SetLevelConfiguration("levelIndex", 98);
            Run("scene " + GameplayScene.SceneName);
            Assert.Equal("GargamelsCastle", Background().name);
            Assert.NotSame(Resources.Load<Texture2D>("Backgrounds/GargamelsCastle"), Background());
        }
    
        /// <summary>A level from the map: its level info popup, then Play.</summary>
        LannodexBubbleShooter PlayFromTheMap(int levelIndex)
        {
            // Unlike index -1, a map level opens its level info popup first, and
            // PlayFromTheMapInfo confirms it.
            Play(levelIndex);
            return PlayFromTheMapInfo(levelIndex);
        }

        LannodexBubbleShooter PlayFromTheMapInfo(int levelIndex)
        {
            // The popup shows the one-based number, so index 0 reads "Level 1" and index 65 reads
            // "Level 66".
            Assert.Contains("levelText \"Level " + (levelIndex + 1) + "\"", Run("screen"));
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 1");
            return UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
        }

        /// <summary>Level 1 from the map: Play on the level info popup, then its three bubbles shot straight up; no shot matches.</summary>
        LannodexBubbleShooter LoseLevel1()
        {
            LannodexBubbleShooter shooter = PlayFromTheMap(0);
            // Level 1 (index 0) gives three bubbles to shoot.
            Assert.Equal(3, shooter.BubbleQueue.bubbleCount);
            for (int shot = 0; shot < 3; shot++)
            {
                Assert.Equal("Wait For Shot", Fsm(shooter));
                // Each straight-up shot lands without a match, so after three shots the queue is
                // empty and the level is lost.
                Shoot(540, 1500);
            }
            Run("wait 2");
            // A loss stops on the "Lose" state and offers the second chance popup; the tests below
            // start from this point.
            Assert.Equal("Lose", Fsm(shooter));
            Assert.Contains("SecondChancePopup(Clone)", Run("screen"));
            return shooter;
        }

        [Fact]
        public void FreeSecondChanceGivesBubblesAndPlayGoesOn()
        {
            LannodexBubbleShooter shooter = LoseLevel1();
            Run("click SecondChancePopup(Clone)/m_freebeeButton");
            Run("wait 2");
            Assert.Equal("Wait For Shot", Fsm(shooter));
            // Three shots spent the starting bubbles, and the free second chance gives five new
            // ones.
            Assert.Equal(5, shooter.BubbleQueue.bubbleCount);
        }
    
        [Fact]
        public void TappingTheQueueSwapsTheActiveAndNextBubble()
        {
            LannodexBubbleShooter shooter = Play(-1);
            // Index 0 of the queue is the active bubble and index 1 is the next one.
            IBubble active = shooter.BubbleQueue.bubbles[0];
            IBubble next = shooter.BubbleQueue.bubbles[1];
            // (396, 211) is where the queue is drawn on the screen; tapping it swaps the two
            // bubbles.
            Run("tap 396 211");
            Run("wait 1");
            Assert.Same(next, shooter.BubbleQueue.activeBubble);
            Assert.Same(active, shooter.BubbleQueue.bubbles[1]);
            // Level 0's queue holds ten bubbles, and a swap spends none of them.
            Assert.Equal(10, shooter.BubbleQueue.bubbleCount);
        }

        [Fact]
        public void AShotBelowTheAllowedAngleIsNotFired()
        {
            LannodexBubbleShooter shooter = PlayFromTheMap(0);
            Assert.Equal(3, shooter.BubbleQueue.bubbleCount);
            Run("press 540 288");
            // (1080, 450) lies far right and only a little above the press point at y 288, so the
            // aim is too flat. The bubble is not fired: the count stays 3 and the state stays
            // "Wait For Shot".
            Run("drag 1080 450");
            Run("release 1080 450");
            Run("wait 1");
            Assert.Equal(3, shooter.BubbleQueue.bubbleCount);
            Assert.Equal("Wait For Shot", Fsm(shooter));
            // A steeper aim to the right is fired and spends one bubble, 3 to 2.
            Shoot(900, 1500);
            Assert.Equal(2, shooter.BubbleQueue.bubbleCount);
        }

        [Fact]
        public void RescueLevelIsWonWhenTheItemsAreCollected()
        {
            // Index 1 is level 2, a collection level whose goals include Acorn item bubbles.
            LannodexBubbleShooter shooter = PlayFromTheMap(1);
            Assert.True(shooter.isCollectionLevel);
            Assert.Contains("Acorn", shooter.collectionGoals.Select(g => g.itemName));
            Shoot(540, 1500);
            Run("wait 3");
            // The objective reads "2 / 2" once the single shot has freed both items, and every
            // goal's current quantity then equals its total.
            Assert.Contains("m_objectiveText \"2 / 2\"", Run("screen"));
            Assert.All(shooter.collectionGoals, g => Assert.Equal(g.totalQuantity, g.currentQuantity));
            Assert.True(shooter.GameIsOver);
        }

        [Fact]
        public void RescuedNpcIsSavedForTheMission()
        {
            LannodexBubbleShooter shooter = PlayFromTheMap(2);
            // Index 2 is level 3, whose NPC to rescue is "hefty"; the shot at x 240 aims to the
            // left side of the board.
            Assert.Equal("hefty", shooter.npcIdToCollect);
            Shoot(240, 1500);
            Run("wait 3");
            Assert.True(shooter.GameIsOver);
            // The rescued NPC is stored as not yet awarded in the player data.
            Assert.Equal("hefty", LannodexSaveService.Instance.playerData.missionNpcNotYetAwarded);
        }

        [Fact]
        public void ReplayAfterALossReloadsTheLevel()
        {
            LoseLevel1();
            // Closing the second chance popup leads to the lose popup, whose confirm button
            // replays the level.
            Run("click SecondChancePopup(Clone)/closeButton");
            Run("wait 1");
            Run("click LosePopup(Clone)/confirmButton");
            Assert.Contains("Loading levelName " + GameplayScene.SceneName, m_log.ToString());
            // The replay reloads the gameplay scene with levelIndex still 0. The default -5 tells
            // a missing value apart from a stored 0.
            Assert.Equal(0, BaseGameInitializer.GetLevelConfiguration("levelIndex", -5));
        }

        [Fact]
        public void ReplayWithNoHeartsLeftOpensNoHearts()
        {
            LoseLevel1();
            IHeartService hearts = UnityEngine.Object.FindObjectOfType<QuameVio.ExampleProject.HeartService>();
            while (hearts.heartsRemaining > 1)
            {
                hearts.RemoveHeart();
            }
            Run("click SecondChancePopup(Clone)/closeButton");
            Run("wait 1");
            Assert.Equal(0, hearts.heartsRemaining);
            Run("click LosePopup(Clone)/confirmButton");
            Run("wait 1");
            // With no hearts, replay opens the no-hearts popup instead of reloading the level.
            Assert.Contains("NoHeartsPopup(Clone)", Run("screen"));
        }

        [Fact]
        public void PauseAndQuitBeforeTheFirstShotKeepsTheHeart()
        {
            PlayerPrefs.SetInt("MIVILIN_FTUE_COMPLETIONS-Level1_AimAndShoot", 1); // level 1's tutorial already had (it holds off the pause)
            PlayFromTheMap(0);
            IHeartService hearts = UnityEngine.Object.FindObjectOfType<QuameVio.ExampleProject.HeartService>();
            int before = hearts.heartsRemaining;
            // Escape opens the pause popup, as the pause button does.
            Run("key Escape");
            Run("wait 1");
            Assert.Contains("PausePopup(Clone)", Run("screen"));
            Run("click PausePopup(Clone)/quitButton");
            Run("wait 1");
            // Quitting before any shot costs no heart, and the game returns to the Collection
            // scene.
            Assert.Equal(before, hearts.heartsRemaining);
            Assert.Contains("Loading levelName Collection", m_log.ToString());
        }

        [Fact]
        public void SecondChanceWithoutEnoughCoinsOpensTheCoinStore()
        {
            // No coins are added here, so the paid second chance (confirmButton) opens the coin
            // store instead of buying.
            LoseLevel1();
            Run("click SecondChancePopup(Clone)/confirmButton");
            Run("wait 1");
            Assert.Contains("CoinStorePopup(Clone)", Run("screen"));
        }
    
        [Fact]
        public void MoreBubblesBoosterAddsThreeAndQuittingBeforeAShotRefundsIt()
        {
            BootGame();
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            // The player is set up before the scene loads: levels completed up to index 5, the
            // aim-and-shoot tutorial done, and one MoreBubbles booster in stock.
            player.highestLevelCompletedIndex = 5;
            player.completedFtues.Add("Level1_AimAndShoot");
            player.boosterInventory.Add(BoosterType.MoreBubbles, 1);
            BaseGameInitializer.SetLevelConfiguration("levelIndex", 0);
            Run("scene " + GameplayScene.SceneName);
            Run("wait 1");
            // The booster is chosen on the level info popup before Play.
            Run("click LevelInfoPopup(Clone)/m_boosterHud/m_moreBubblesButton/m_button");
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 3");
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            // Level 1's three bubbles plus the booster's three give six, and the stock goes from 1
            // to 0 when play starts.
            Assert.Equal(6, shooter.BubbleQueue.bubbleCount);
            Assert.Equal(0, player.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            Run("key Escape");
            Run("wait 1");
            Run("click PausePopup(Clone)/quitButton");
            // Quitting before any shot returns the booster, so the stock goes from 0 back to 1.
            Assert.Equal(1, player.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
        }

        [Fact]
        public void PauseTogglesSoundAndQuitAfterAShotCostsAHeart()
        {
            PlayFromTheMap(0);
            IHeartService hearts = UnityEngine.Object.FindObjectOfType<QuameVio.ExampleProject.HeartService>();
            int before = hearts.heartsRemaining;
            Shoot(540, 1500);
            Run("click LannodexGameplayHud/pauseButton");
            Run("wait 1");
            Run("click PausePopup(Clone)/sfxToggle");
            // Toggling sound effects off sets the AudioManager's sfxVolume to 0.
            Assert.Equal(0f, AudioManager.instance.sfxVolume);
            Run("click PausePopup(Clone)/quitButton");
            Run("wait 1");
            // After a shot, quitting warns first that a heart will be lost.
            Assert.Contains("LoseHeartWarningPopup(Clone)", Run("screen"));
            Run("click LoseHeartWarningPopup(Clone)/confirmButton");
            Run("wait 1");
            // Confirming the warning costs exactly one heart and shows the lose popup.
            Assert.Equal(before - 1, hearts.heartsRemaining);
            Assert.Contains("LosePopup(Clone)", Run("screen"));
            // the app paused and resumed after the loss: the heart stays lost
            Host.Pause(true);
            Host.Pause(false);
            Assert.Equal(before - 1, hearts.heartsRemaining);
        }

        [Fact]
        public void BuyingASecondChanceCostsCoinsAndGivesBubbles()
        {
            LannodexBubbleShooter shooter = LoseLevel1();
            // The cost must be positive, otherwise spending coins would not be visible in the
            // balance.
            int cost = GameConstants.GetInt("SECOND_CHANCE_COST_1");
            Assert.True(cost > 0);
            // AddCoins returns the balance after adding, and 100 more than the cost is enough to
            // buy. For example, a cost of 50 adds 150, and the balance should drop by 50 after the
            // purchase.
            int coins = MivilinInventory.AddCoins(cost + 100, CoinEffector.IGNORE);
            Run("click SecondChancePopup(Clone)/confirmButton");
            Run("wait 2");
            Assert.Equal(coins - cost, LannodexSaveService.Instance.playerData.GetCoins());
            Assert.Equal("Wait For Shot", Fsm(shooter));
            Assert.True(shooter.BubbleQueue.bubbleCount > 0);
        }

        [Fact]
        public void InfinityLevelFromThePlaylistIsWonAndCounted()
        {
            BootGame();
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            // The playlist level is chosen from the player's infinity progress;
            // infinityLevelsPlayed is passed by ref so the call can update it.
            ILevelData level = InfinityModeLevelDatabase.GetInfinityLevel(player.highestInfinityLevelCompleted, ref player.infinityLevelsPlayed, player.currentInfinityLevelInfo);
            Assert.NotNull(level);
            // A fresh player's first pick is recorded as "Easy,1", and it is saved as the current
            // level info, as the playlist path does.
            Assert.Equal("Easy,1", InfinityModeLevelDatabase.loadedInfinityLevelInfo);
            player.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
            BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
            // For infinity levels, levelIndex carries the highest completed map level rather than
            // a level to load.
            BaseGameInitializer.SetLevelConfiguration("levelIndex", player.highestLevelCompletedIndex);
            Run("scene " + GameplayScene.SceneName);
            Run("wait 1");
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            // The queue starts with the chosen level's bubble count, which shows the playlist
            // level was loaded.
            Assert.Equal(level.bubbleCount, shooter.BubbleQueue.bubbleCount);
            Shoot(540, 1500);
            Run("wait 5");
            // Winning counts the infinity level (0 to 1) and clears the current level info.
            Assert.Equal(1, player.highestInfinityLevelCompleted);
            Assert.Equal("", player.currentInfinityLevelInfo);
        }

        [Fact]
        public void GymLevelChosenInTheGymListIsPlayed()
        {
            Play(-1);
            IPopupService popups = NewPopupService.Instance;
            // The gym list popup is opened directly through the popup service, closing any others.
            popups.OpenAndCloseOthers(popups.GetPopup<GymLevelsPopup>("GymLevelsPopup"));
            Run("wait 1");
            Assert.Contains("Label \"gym_single_colour\"", Run("screen"));
            // The first gym item sets isGymLevel and starts loading the gameplay scene, as the log
            // shows.
            Run("click GymLevelsPopup(Clone)/m_gridParent/GymItem(Clone)/Button");
            Assert.True(BaseGameInitializer.GetLevelConfiguration("isGymLevel", false));
            Assert.Contains("Loading levelName " + GameplayScene.SceneName, m_log.ToString());
            Run("wait 3");
            // If the flag is still set after the wait, the scene was not reloaded, so it is loaded
            // here directly.
            if (BaseGameInitializer.GetLevelConfiguration("isGymLevel", false))
            {
                Run("scene " + GameplayScene.SceneName);   // no loading screen prefab (the title scene's) in this build
                Run("wait 1");
            }
            // A gym level goes through the level info popup as index 65, shown as "Level 66".
            LannodexBubbleShooter shooter = PlayFromTheMapInfo(65);
            Assert.Equal(21, shooter.Board.GetSize());
            // The flag is cleared once the gym level is loaded. The default true makes false mean
            // it was really cleared.
            Assert.False(BaseGameInitializer.GetLevelConfiguration("isGymLevel", true));
        }

        // ---- the rules the jobs rest on ----

        /// <summary>A level built as the level files hold it: rows of R/B/Y/G cells and I (an "Acorn" item bubble), '.' empty.</summary>
        static QuameVio.Lannodex.LannodexLevelData Level(string mode, short bubbleCount, params string[] rows)
        {
            // rowCount is the number of row strings; each string gives one board row, from row 0
            // at the top.
            var level = new QuameVio.Lannodex.LannodexLevelData { GameMode = mode, bubbleCount = bubbleCount, rowCount = rows.Length };
            level.bubbles = new System.Collections.Generic.List<BubbleTypeBubbleDataPair>();
            for (int row = 0; row < rows.Length; row++)
            {
                // Cells are separated by single spaces, and a cell's position in the string is its
                // column.
                string[] cells = rows[row].Split(' ');
                for (int col = 0; col < cells.Length; col++)
                {
                    var data = new System.Collections.Generic.Dictionary<string, object> { { "col", col }, { "row", row } };
                    int type = BubbleTypes.Regular;
                    switch (cells[col])
                    {
                        // A '.' leaves the cell empty; continue goes to the next column without
                        // adding a bubble.
                        case ".": continue;
                        // Type 2 is the item bubble, and its item id goes under the "item" key.
                        case "I": type = 2; data["item"] = "Acorn"; break;
                        // R, B and Y map to indexes 0 to 2. Any other letter, G included, gives -1
                        // or 3 and falls to Green.
                        default: data["colorMask"] = (int)"RBYG".IndexOf(cells[col]) switch { 0 => BubbleColorMask.Red, 1 => BubbleColorMask.Blue, 2 => BubbleColorMask.Yellow, _ => BubbleColorMask.Green }; break;
                    }
                    level.bubbles.Add(new BubbleTypeBubbleDataPair { bubbleType = type, bubbleData = data });
                }
            }
            // Every level built here starts with three red bubbles in the queue.
            level.startingBubbles = new ObservedList<BubbleColorMask> { BubbleColorMask.Red, BubbleColorMask.Red, BubbleColorMask.Red };
            return level;
        }

        /// <summary>A level played through the gym path (GymLevelsPopup's configuration), then Play on its info popup.</summary>
        LannodexBubbleShooter PlayGym(ILevelData level)
        {
            // These are the values GymLevelsPopup sets; the level object itself is passed under
            // "gymDataKey".
            BaseGameInitializer.SetLevelConfiguration("isGymLevel", true);
            BaseGameInitializer.SetLevelConfiguration("gymDataKey", level);
            // Gym levels confirm their info popup as index 65, so PlayFromTheMap checks for "Level
            // 66".
            return PlayFromTheMap(65);
        }

        [Fact]
        public void HexNeighboursDependOnRowParity()
        {
            var neighbours = new VectorHex[6];
            // Even row 2 shares columns 2 and 3 with the rows above and below, so its diagonal
            // neighbours lean left.
            VectorHex.GetNeighborsNonAlloc(VectorHex.FromColumnRowCoordinates(3, 2), neighbours);
            Assert.Equal(new[] { "2,1", "2,2", "2,3", "3,1", "3,3", "4,2" }, neighbours.Select(n => n.col + "," + n.row).OrderBy(n => n));
            // Odd row 1 shares columns 3 and 4 with its neighbouring rows, so its diagonal
            // neighbours lean right.
            VectorHex.GetNeighborsNonAlloc(VectorHex.FromColumnRowCoordinates(3, 1), neighbours);
            Assert.Equal(new[] { "2,1", "3,0", "3,2", "4,0", "4,1", "4,2" }, neighbours.Select(n => n.col + "," + n.row).OrderBy(n => n));
            // Two hex positions built from the same coordinates are equal, which the set
            // comparisons rely on.
            Assert.Equal(VectorHex.FromColumnRowCoordinates(3, 1), VectorHex.FromColumnRowCoordinates(3, 1));
        }

        [Fact]
        public void TwoOfAColourStayAndThreePop()
        {
            // Row 0 holds one red at column 5; the straight-up red shot sticks below it in row 1.
            // Two reds don't pop, so the size is 2.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, ". . . . . R"));
            Shoot(540, 1500);
            Assert.Equal(2, shooter.Board.GetSize());
            IBubble landed = shooter.BubbleLauncher.lastBubbleShot;
            Assert.Equal(1, landed.row);
            // The landed bubble is snapped to the world position of its grid cell.
            Assert.Equal((Vector3)shooter.Board.GetWorldPosition(landed.Position), landed.gameObject.transform.position);
            // The third red makes three touching reds, and all of them pop, leaving 0.
            Shoot(540, 1500);
            Assert.Equal(0, shooter.Board.GetSize());
        }

        [Fact]
        public void AShotReachingTheCeilingSticksInTheTopRow()
        {
            // Column 5 of the top row is empty and the reds sit at columns 9 and 10, so the
            // straight shot reaches the ceiling. It sticks in row 0 away from them, and nothing
            // pops: 3 bubbles.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, ". . . . . . . . . R R"));
            Shoot(540, 1500);
            Assert.Equal(3, shooter.Board.GetSize());
            Assert.Equal(0, shooter.BubbleLauncher.lastBubbleShot.row);
        }

        [Fact]
        public void BubblesLeftHangingDropWhenTheirAnchorPops()
        {
            // Two reds sit at (4,0) and (5,0), and blue (3,1) and yellow (3,2) hang below. The red
            // shot pops three reds, and blue and yellow, now without an anchor, drop.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, ". . . . R R", ". . . B", ". . . Y"));
            IBubble blue = shooter.Board.GetCell(3, 1, 0);
            IBubble yellow = shooter.Board.GetCell(3, 2, 0);
            Shoot(540, 1500);
            Assert.True(blue.isDropped);
            Assert.True(yellow.isDropped);
            Assert.Equal(0, shooter.Board.GetSize());
        }

        [Fact]
        public void TrajectoryKeepsTheAngleRuleAndBouncesOffTheWalls()
        {
            LannodexBubbleShooter shooter = Play(-1);
            BubbleLauncher launcher = shooter.BubbleLauncher;
            Vector2 origin = new Vector2(0f, -7f);
            BubbleLauncher.TrajectoryData trajectory;
            // A direction of (1, 0.4) is too flat, and a downward direction is refused as well;
            // both return false.
            Assert.False(launcher.GetTrajectory(origin, new Vector2(1f, 0.4f), false, out trajectory));
            Assert.False(launcher.GetTrajectory(origin, new Vector2(-1f, -1f), false, out trajectory));
            Assert.True(launcher.GetTrajectory(origin, new Vector2(0f, 1f), false, out trajectory));
            // Straight up hits a bubble directly, so the path is only the start and the hit point.
            Assert.Equal(2, trajectory.WayPoints.Count);
            Assert.NotNull(trajectory.HitBubble);
            Assert.True(launcher.GetTrajectory(origin, new Vector2(-1f, 1f), false, out trajectory));
            Assert.True(trajectory.WayPoints.Count >= 3);
            // Aiming up-left reaches the left wall at x -5 (two decimal places), and the next
            // waypoint lies to its right after the bounce.
            Assert.Equal(-5f, trajectory.WayPoints[1].x, 2);
            Assert.True(trajectory.WayPoints[2].x > trajectory.WayPoints[1].x);
        }

        [Fact]
        public void WinAndLoseChecks()
        {
            // Row 0 holds an Acorn item at column 1 and a red at column 5. The red blocks the win;
            // with only the item left, IsGameWon is true.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, ". I . . . R"));
            Assert.False(shooter.IsGameWon());
            shooter.Board.RemoveCell(5, 0, 0);
            Assert.True(shooter.IsGameWon());
            Assert.False(shooter.IsGameLost());
            // The level counts as lost once no bubbles are left in the queue.
            shooter.BubbleQueue.bubbleCount = 0;
            Assert.True(shooter.IsGameLost());
        }

        [Fact]
        public void LevelFilesReadInBothFormats()
        {
            ILevelData flat;
            // level_2 is loaded from Resources, and below the same level is read from its JSON
            // file on disk.
            Assert.True(LevelLoader.Instance.TryLoadFromResources("level_2", out flat));
            string json = Path.Combine(DataFolder, "level_2.txt");
            // The JSON lies three folders above the build output; it is copied into DataFolder as
            // .txt for the absolute-path loader.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "Levels", "level_2.json"), json);
            ILevelData text;
            Assert.True(new LannodexLevelLoader().TryLoadFromAbsolutePath(json, out text));
            Assert.Equal(text.GameMode, flat.GameMode);
            Assert.Equal(text.bubbleCount, flat.bubbleCount);
            // The bubble lists must match in order, by type and cell.
            Assert.Equal(text.bubbles.Select(b => b.bubbleType + ":" + b.bubbleData["col"] + "," + b.bubbleData["row"]),
                flat.bubbles.Select(b => b.bubbleType + ":" + b.bubbleData["col"] + "," + b.bubbleData["row"]));
            // level_2 holds two item bubbles (type 2), both Acorns.
            Assert.Equal(new[] { "Acorn", "Acorn" }, flat.bubbles.Where(b => b.bubbleType == 2).Select(b => ItemBubble.GetItemId(b.bubbleData)));
            ILevelData zipped;   // the same level zipped and encrypted, as the infinity playlist holds it
            Assert.True(new LannodexLevelLoader().TryLoadFromResourcesPath("LannodexLevelData/EndlessPlaylist/MediumLevels/level_1", out zipped));
            // Only the count of bubbles and the mode are compared for the zipped copy.
            Assert.Equal(text.bubbles.Count, zipped.bubbles.Count);
            Assert.Equal(text.GameMode, zipped.GameMode);
        }
    }
}
