// The special bubbles, boosters, supers and the boss level in a running gameplay scene (a level set as the gym list does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    using BubbleShooter = QuameVio.BubbleShooter.BubbleShooter;

    /// <summary>
    /// Each test boots the game, drives it through text commands and asserts the resulting board,
    /// queue or save state. Every line from Host.Log is also copied into m_log, so a test can check
    /// afterwards that no "[exception]" line was written during the run.
    /// </summary>
    public class BubblesTests : World, IDisposable
    {
        /// <summary>
        /// Collects the whole log of one test as a single text. EveryBubbleTypeIsPlacedByALevelFile
        /// and ALockedBoosterTellsTheLevelThatUnlocksIt search it for "[exception]".
        /// </summary>
        readonly StringWriter m_log = new StringWriter();

        public BubblesTests()
        {
            // xUnit builds a new instance of the class for each test, so each test's m_log starts
            // empty. The handler is removed again in Dispose.
            Host.Log += OnLog;
        }

        void OnLog(string line) { m_log.WriteLine(line); }

        void IDisposable.Dispose()
        {
            // The handler is unhooked before the base Dispose runs, so log lines raised while
            // World tears down, or during later tests, never reach this writer.
            Host.Log -= OnLog;
            base.Dispose();
        }

        /// <summary>
        /// Reads the active state of the shooter's PlayMakerFSM. Shoot and the tests compare it
        /// with literal state names such as "Wait For Shot", "Win" and "Lose", so a renamed state
        /// makes those waits run to their timeouts.
        /// </summary>
        static string Fsm(BubbleShooter shooter) { return shooter.GetComponent<PlayMakerFSM>().ActiveStateName; }

        /// <summary>
        /// Aims and fires one shot. It presses at (540, 288), drags to (x, y) and releases there,
        /// then blocks until the turn has finished.
        /// </summary>
        void Shoot(int x, int y)
        {
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            Run("press 540 288");
            Run("drag " + x + " " + y);
            Run("release " + x + " " + y);
            // Waits up to one second for the FSM to leave "Wait For Shot". Without this step the
            // next wait could return at once, because the state still reads "Wait For Shot" from
            // before the shot.
            Host.RunUntil(() => Fsm(shooter) != "Wait For Shot", 1f);
            // Waits up to ten seconds for the turn to end: the shooter is back in "Wait For Shot",
            // the game is over, or the FSM is in "Win" or "Lose". The result is not checked, so a
            // timeout only shows up in the assertions that follow.
            Host.RunUntil(() => Fsm(shooter) == "Wait For Shot" || shooter.GameIsOver || Fsm(shooter) == "Win" || Fsm(shooter) == "Lose", 10f);
        }

        /// <summary>A level as the level files hold it. A cell: '.' empty, R/B/Y/G a basic bubble, "id" or "id:R" a bubble
        /// of that type (and colour), "2" an Acorn item.</summary>
        static QuameVio.Lannodex.LannodexLevelData Level(string mode, short bubbleCount, params string[] rows)
        {
            // rowCount is the number of row strings, so an empty string still counts as a row. A
            // row's column count comes from its own cells, and rows may differ in length.
            var level = new QuameVio.Lannodex.LannodexLevelData { GameMode = mode, bubbleCount = bubbleCount, rowCount = rows.Length };
            level.bubbles = new List<BubbleTypeBubbleDataPair>();
            for (int row = 0; row < rows.Length; row++)
            {
                // Empty entries are removed, so extra spaces add no columns. A cell's column is
                // its position among the tokens, with "." tokens included.
                string[] cells = rows[row].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (int col = 0; col < cells.Length; col++)
                {
                    // "+" stacks several bubbles on one cell. For example "Y+46" adds a yellow
                    // basic bubble and a type-46 entry, both with the same col and row.
                    foreach (string cell in cells[col].Split('+'))
                    {
                        // An empty cell adds nothing, but col has already advanced, so the cells
                        // after it keep their positions.
                        if (cell == ".")
                            continue;
                        var data = new Dictionary<string, object> { { "col", col }, { "row", row } };
                        string[] parts = cell.Split(':');
                        // Only the first character decides. A leading letter means
                        // BubbleTypes.Regular with that letter as its colour; anything else must
                        // parse as an int, or int.Parse throws.
                        bool basic = char.IsLetter(parts[0][0]);
                        int type = basic ? BubbleTypes.Regular : int.Parse(parts[0]);
                        // A numbered bubble has a colour only when a second part is given. For
                        // example "97:B" gives type 97 with Blue, while "50" writes no colorMask
                        // key at all.
                        string color = basic ? parts[0] : parts.Length > 1 ? parts[1] : null;
                        if (color != null)
                            data["colorMask"] = (int)Color(color);
                        // Type 2 gets only the Acorn item. Every other non-regular type gets all
                        // the Specials defaults, whether or not its class reads them.
                        if (type == 2)
                            data["item"] = "Acorn";
                        else if (type != BubbleTypes.Regular)
                            foreach (var key in Specials)
                                data[key.Key] = key.Value;
                        // Parts from index 2 on are key=value pairs written after the Specials
                        // defaults, so they override them. For example "51:B:primed=true" turns
                        // primed from false to true. A value is tried as a bool first and then as
                        // an int, and a part without "=" throws IndexOutOfRangeException.
                        for (int i = 2; i < parts.Length; i++)
                            data[parts[i].Split('=')[0]] = bool.TryParse(parts[i].Split('=')[1], out bool flag) ? flag : int.Parse(parts[i].Split('=')[1]);
                        level.bubbles.Add(new BubbleTypeBubbleDataPair { bubbleType = type, bubbleData = data });
                    }
                }
            }
            // Every level built here starts its queue with three Red bubbles. Tests that expect a
            // red shot depend on this, such as the wildcard turning Red.
            level.startingBubbles = new ObservedList<BubbleColorMask> { BubbleColorMask.Red, BubbleColorMask.Red, BubbleColorMask.Red };
            return level;
        }

        /// <summary>The keys a level file holds for a special bubble (as FlatLevelData gives them back).</summary>
        static readonly Dictionary<string, object> Specials = new Dictionary<string, object>
        {
            { "layer", 0 }, { "isOn", true }, { "isCauldronActive", true }, { "CauldronRadius", 1 }, { "GhostVis", true }, { "primed", false },
            { "BlastIndex", 0 }, { "RotationIndex", 0 }, { "LeftColor", (int)BubbleColorMask.Red }, { "RightColor", (int)BubbleColorMask.Blue },
        };

        static BubbleColorMask Color(string c)
        {
            // IndexOf returns -1 for a letter outside "RBYG", so any unknown letter falls through
            // to Green along with "G" itself.
            return "RBYG".IndexOf(c) switch { 0 => BubbleColorMask.Red, 1 => BubbleColorMask.Blue, 2 => BubbleColorMask.Yellow, _ => BubbleColorMask.Green };
        }

        /// <summary>Boots, plays the level through the gym configuration and Play on its level info popup.</summary>
        LannodexBubbleShooter PlayGym(ILevelData level, params (BoosterType booster, int count)[] inventory)
        {
            // The level comes from OpenGym, which leaves the level info popup on screen.
            OpenGym(level, inventory);
            // Confirming the popup starts play.
            Run("click LevelInfoPopup(Clone)/confirmButton");
            // The one-second wait gives the scene time to create the shooter before
            // FindObjectOfType looks for it; too early a lookup returns null.
            Run("wait 1");
            return UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
        }

        /// <summary>Boots with 30 levels done and the inventory given, loads the level as the gym list does: its info popup.</summary>
        void OpenGym(ILevelData level, params (BoosterType booster, int count)[] inventory)
        {
            // Each call boots afresh, then edits the save data before the gameplay scene loads, so
            // the scene reads the edited values.
            BootGame();
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            // A high completed-level index makes the level-gated boosters usable.
            // ALockedBoosterTellsTheLevelThatUnlocksIt lowers it after OpenGym to get a locked
            // button.
            player.highestLevelCompletedIndex = 30;
            // The inventory pairs are added on top of whatever the freshly booted save already
            // holds.
            foreach (var (booster, count) in inventory)
                player.boosterInventory.Add(booster, count);
            // All five configuration keys are set before the scene command. gymDataKey carries the
            // level object itself rather than a file name.
            BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
            BaseGameInitializer.SetLevelConfiguration("levelIndex", 65);
            BaseGameInitializer.SetLevelConfiguration("isGymLevel", true);
            BaseGameInitializer.SetLevelConfiguration("gymDataKey", level);
            Run("scene " + GameplayScene.SceneName);
            Run("wait 1");
        }

        /// <summary>A gym level file (Resources LevelData/GymLevels), read as the gym list reads it.</summary>
        static ILevelData Gym(string name)
        {
            ILevelData level;
            // Resources.Load returns null when the asset is missing. The assertion makes a file
            // that fails to load stop the test here, before the scene is opened.
            Assert.True(LevelLoader.Instance.TryLoad(Resources.Load<TextAsset>("LevelData/GymLevels/" + name), out level));
            return level;
        }

        [Fact]
        public void EveryBubbleTypeIsPlacedByALevelFile()
        {
            // Only the type ids under 102 are expected to appear in the gym_specials file.
            var types = GameplayBubbles.Types.Where(t => t.type < 102).Select(t => t.type).ToList();
            LannodexBubbleShooter shooter = PlayGym(Gym("gym_specials"));
            Assert.Equal("Wait For Shot", Fsm(shooter));
            var placed = new HashSet<int>();
            // A bubble counts only if it has a board and the board's cell at its own col, row and
            // layer holds that same object. This leaves out queued bubbles and leftover objects.
            foreach (BaseBubble bubble in UnityEngine.Object.FindObjectsOfType<BaseBubble>())
                if (bubble.board != null && shooter.Board.GetCell(bubble.col, bubble.row, bubble.layer) == (IBubble)bubble)
                    placed.Add(bubble.bubbleType);
            // Except leaves the expected types that were never placed. An empty result means every
            // one of them was found, and duplicates make no difference.
            Assert.Empty(types.Except(placed));
            // One shot has to run the reactions of all the placed specials without an exception
            // line in the log.
            Shoot(540, 1500);
            Assert.DoesNotContain("[exception]", m_log.ToString());
        }

        /// <summary>
        /// Counts the occupied layer-0 cells of one row across all Board.colCount columns. Stacked
        /// layers are ignored.
        /// </summary>
        static int Count(BubbleShooter shooter, int row)
        {
            int n = 0;
            for (int col = 0; col < shooter.Board.colCount; col++)
                if (shooter.Board.GetCell(col, row, 0) != null)
                    n++;
            return n;
        }

        [Fact]
        public void InGameZapBoostersClearARowAndAColumn()
        {
            // Row 0 holds 11 bubbles and row 1 holds 10. Row 2 has 11 cells with a gap at column
            // 5, so it holds 10 bubbles.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, "R B Y G R B Y G R B Y", "B Y G R B Y G R B Y", "G R B Y G . B Y G R B"),
                (BoosterType.HorizontalZap, 1), (BoosterType.VerticalZap, 1));
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            Run("click LannodexGameplayHud/InGameBoosterHud/m_horizontalZapButton/m_button");
            Assert.IsType<HorizontalZapBubble>(shooter.BubbleQueue.activeBubble);
            // The booster leaves the inventory as soon as its button is pressed, before the shot
            // is fired.
            Assert.Equal(0, player.boosterInventory.GetQuantity(BoosterType.HorizontalZap));
            Shoot(540, 1500);
            Run("wait 2");
            // After the horizontal zap, the bottom row is empty and row 1 still holds all 10 of
            // its bubbles.
            Assert.Equal(0, Count(shooter, 2));
            Assert.Equal(10, Count(shooter, 1));
            Run("click LannodexGameplayHud/InGameBoosterHud/m_verticalZapButton/m_button");
            Assert.IsType<VerticalZapBubble>(shooter.BubbleQueue.activeBubble);
            Shoot(540, 1500);
            Run("wait 2");
            // The vertical zap then takes one bubble from row 0 (11 to 10) and two from row 1 (10
            // to 8).
            Assert.Equal(new[] { 10, 8, 0 }, new[] { Count(shooter, 0), Count(shooter, 1), Count(shooter, 2) });
        }

        [Fact]
        public void RainbowAndColorClearBoostersAndBuyingOneForCoins()
        {
            // Row 1 holds only a Blue at column 4 and a Red at column 5. The rainbow shot is
            // expected to clear both of them.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 5, "R B Y G R B Y G R B Y", ". . . . B R"), (BoosterType.RainbowBubble, 1));
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            Run("click LannodexGameplayHud/InGameBoosterHud/m_rainbowBubbleButton/m_button");
            Assert.IsType<RainbowBubble>(shooter.BubbleQueue.activeBubble);
            Shoot(540, 1500);
            Run("wait 2");
            Assert.Null(shooter.Board.GetCell(4, 1, 0));
            Assert.Null(shooter.Board.GetCell(5, 1, 0));

            // 5000 coins are enough for the ColorClear purchase. The assertion at 191 fixes its
            // price at 1999 coins.
            MivilinInventory.AddCoins(5000, CoinEffector.OTHER);
            int coins = player.GetCoins();
            Run("click LannodexGameplayHud/InGameBoosterHud/m_colorClearButton/m_button");
            Run("wait 1");
            Run("click BuyBoosterPopup(Clone)/confirmButton");
            Assert.Equal(coins - 1999, player.GetCoins());
            Assert.Equal(1, player.boosterInventory.GetQuantity(BoosterType.ColorClear));
            Run("wait 1");
            // The success popup is closed before the booster button is pressed again.
            Run("click PurchaseSuccessPopup(Clone)/closeButton");
            Run("wait 1");
            Run("click LannodexGameplayHud/InGameBoosterHud/m_colorClearButton/m_button");
            Assert.IsType<ColorClearBoosterBubble>(shooter.BubbleQueue.activeBubble);
            // The ColorClear shot is aimed at x = 380. The assertions then fix the booster
            // quantity at 0 and the board at 8 cells.
            Shoot(380, 1500);
            Run("wait 3");
            Assert.Equal(0, player.boosterInventory.GetQuantity(BoosterType.ColorClear));
            Assert.Equal(8, shooter.Board.GetSize());

            // All coins are removed, so the second purchase cannot be paid. Confirming it then
            // opens the coin store.
            MivilinInventory.RemoveCoins(player.GetCoins(), CoinEffector.OTHER);
            Run("click LannodexGameplayHud/InGameBoosterHud/m_colorClearButton/m_button");
            Run("wait 1");
            Run("click BuyBoosterPopup(Clone)/confirmButton");
            Run("wait 1");
            Assert.Contains("CoinStorePopup(Clone)", Run("screen"));
        }

        [Fact]
        public void ALockedBoosterTellsTheLevelThatUnlocksIt()
        {
            // The gym is opened but not yet confirmed, which leaves room to change the save data
            // first.
            OpenGym(Level("PopBubbles", 5, "R B Y G R B Y G R B Y"));
            // The index is lowered to 0 before gameplay starts, so the ColorClear button is
            // locked. Pressing it shows a tooltip whose single field is "22".
            LannodexSaveService.Instance.playerData.highestLevelCompletedIndex = 0;
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 1");
            Run("click LannodexGameplayHud/InGameBoosterHud/m_colorClearButton/m_button");
            var toolTip = UnityEngine.Object.FindObjectOfType<QuameVio.ToolTips.ToolTipText>();
            Assert.Equal(new[] { "22" }, toolTip.toolTipText.fields);
            Assert.DoesNotContain("[exception]", m_log.ToString());
        }

        [Fact]
        public void PoppingTheSuperColourFillsTheMeterAndTheSuperBombFires()
        {
            LannodexBubbleShooter shooter = PlayGym(Gym("gym_super_bomb"));
            Assert.True(shooter.super.supersAreEnabled);
            // With an empty meter, pressing activate opens the buy popup. The test closes it
            // without buying.
            Run("click LannodexGameplayHud/SuperMeterHud/m_superActivateButton");
            Run("wait 1");
            Assert.Contains("BuyBoosterPopup(Clone)", Run("screen"));
            Run("click BuyBoosterPopup(Clone)/closeButton");
            Run("wait 1");
            Shoot(540, 1500);
            Run("wait 3");
            // One shot at the super colour fills the meter completely.
            Assert.Equal(1f, shooter.super.fillValue);
            Run("click LannodexGameplayHud/SuperMeterHud/m_superActivateButton");
            Run("wait 1");
            Assert.IsType<BombBubble>(shooter.BubbleQueue.activeBubble);
            int before = shooter.Board.GetSize();
            Shoot(540, 1500);
            Run("wait 3");
            // The bomb has to remove more than three cells, counted against the board size before
            // the shot.
            Assert.True(shooter.Board.GetSize() < before - 3);
        }

        [Fact]
        public void BossCountersAndIsBeatenByAFreezeBall()
        {
            // PlayGym returns the base type. The cast throws InvalidCastException if the boss gym
            // level builds any other shooter.
            var shooter = (BossBubbleShooter)PlayGym(Gym("gym_specials_boss"));
            Assert.NotNull(shooter.BossAnimController);
            Assert.True(UnityEngine.Object.FindObjectOfType<BossHud>().gameObject.activeInHierarchy);
            Shoot(200, 1300);
            // After the first shot, the top-left cell holds a Red bubble.
            Assert.Equal(BubbleColorMask.Red, shooter.Board.GetCell(0, 0, 0).bubbleColorMask);
            Shoot(588, 1500);
            Assert.Equal(0f, shooter.bossLife);
            // RunUntil returns true only if the popup appears within five seconds.
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<BossBeatenPopup>() != null, 5f));
            Run("wait 3");
            Assert.Contains("MissionTallyPopup(Clone)", Run("screen"));
        }

        [Fact]
        public void PrelevelSuperFillBoughtForCoinsAndStarShowerFromStock()
        {
            // Row 0 has Reds at columns 4 and 5, and the gaps below them in row 1 leave room for
            // shots to reach them. SuperBubblesRequired is 3.
            var level = Level("PopBubbles", 9, "B Y G B R R G B Y G B", "Y G B Y . . B Y G B");
            level.LannodexData = new QuameVio.BubbleShooter.LannodexLevelData { SuperType = "North", SuperColor = "Red", SuperBubblesRequired = 3 };
            OpenGym(level, (BoosterType.StarShower, 1));
            MivilinInventory.AddCoins(1000, CoinEffector.OTHER);
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            int coins = player.GetCoins();
            // The super fill is bought from the info popup. Its price is fixed at 399 coins by the
            // assertion at 274.
            Run("click LevelInfoPopup(Clone)/m_boosterHud/m_superFillButton/m_button");
            Run("wait 1");
            Run("click BuyBoosterPopup(Clone)/confirmButton");
            Run("wait 1");
            Assert.Equal(coins - 399, player.GetCoins());
            Run("click PurchaseSuccessPopup(Clone)/closeButton");
            Run("wait 1");
            // After the purchase, the super fill button is pressed again to select it, and the
            // star shower is selected from stock. Both are spent when the level starts.
            Run("click LevelInfoPopup(Clone)/m_boosterHud/m_superFillButton/m_button");
            Run("click LevelInfoPopup(Clone)/m_boosterHud/m_starShowerButton/m_button");
            Run("click LevelInfoPopup(Clone)/confirmButton");
            Run("wait 5");
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            Assert.Equal(1f, shooter.super.fillValue);
            Assert.Equal(0, player.boosterInventory.GetQuantity(BoosterType.StarShower));
            Assert.Equal(0, player.boosterInventory.GetQuantity(BoosterType.SuperFill));
            // GetAllCellsNonAlloc fills the array and returns how many cells it wrote. Only those
            // first count entries are read.
            IBubble[] all = new IBubble[64];
            int count = shooter.Board.GetAllCellsNonAlloc(ref all);
            // The star shower is expected to place five PlusBubbles on the board.
            Assert.Equal(5, all.Take(count).Count(b => b is PlusBubble));
            Run("click LannodexGameplayHud/SuperMeterHud/m_superActivateButton");
            Run("wait 1");
            Assert.IsType<NorthSuperBubble>(shooter.BubbleQueue.activeBubble);
        }

        /// <summary>
        /// True if any occupied cell holds a T. It checks cells only, so bubbles in the queue do
        /// not count.
        /// </summary>
        static bool Has<T>(BubbleShooter shooter) where T : BaseBubble
        {
            IBubble[] all = new IBubble[128];
            int count = shooter.Board.GetAllCellsNonAlloc(ref all);
            return all.Take(count).Any(b => b is T);
        }

        [Fact]
        public void TouchedSpecialsReactSpikeGlassAndStar()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "41 41 41 . . 42 . . . 98 R"));
            Shoot(540, 1500);
            // The first shot leaves six cells on the board, and the spike bubble is still among
            // them.
            Assert.Equal(6, shooter.Board.GetSize());
            Assert.True(Has<SpikeBubble>(shooter));
            Shoot(237, 1500);
            Assert.False(Has<LannodexGlassBubble>(shooter));
            int left = shooter.BubbleQueue.bubbleCount;
            Shoot(843, 1500);
            Run("wait 1");
            Assert.False(Has<PlusBubble>(shooter));
            // The shot at x = 843 uses one queued bubble and the plus bubble adds three. For
            // example, with 8 left before the shot there are 10 after it.
            Assert.Equal(left - 1 + 3, shooter.BubbleQueue.bubbleCount);
        }

        /// <summary>
        /// Returns the first occupied cell holding a T. First throws InvalidOperationException when
        /// there is none.
        /// </summary>
        static T Find<T>(BubbleShooter shooter) where T : BaseBubble
        {
            IBubble[] all = new IBubble[128];
            int count = shooter.Board.GetAllCellsNonAlloc(ref all);
            return (T)all.Take(count).First(b => b is T);
        }

        [Fact]
        public void VanishingRetractableSpikeGhostAndCauldronToggleEachTurn()
        {
            // "Y+46" stacks a type-46 bubble on a yellow one at column 10.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "97:B 95:G . 50 . . . . . . Y+46", "B"));
            var vanishing = Find<VanishingBubble>(shooter);
            var spike = Find<RetractableSpikeBubble>(shooter);
            var ghost = Find<GhostBubble>(shooter);
            var cauldron = Find<LannodexMagicCauldronBubble>(shooter);
            // All four start in their on state, go off after one turn and come back on after the
            // next.
            Assert.True(vanishing.isOn && spike.isOn && ghost.IsVisible && cauldron.IsCauldronActive);
            Shoot(540, 1500);
            Assert.False(vanishing.isOn || spike.isOn || ghost.IsVisible || cauldron.IsCauldronActive);
            Shoot(540, 1500);
            Assert.True(vanishing.isOn && spike.isOn && ghost.IsVisible && cauldron.IsCauldronActive);
        }

        [Fact]
        public void TouchedPrimedExplodeAndThreeWayBlastPopAround()
        {
            // "51:B:primed=true" overrides the primed default from Specials, so that bubble starts
            // primed.
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "B Y G B Y G B Y G B Y", "Y G B Y G B Y G B Y", "G B Y G B Y G B Y G B",
                ". 48 . . . 51:B:primed=true"));
            int before = shooter.Board.GetSize();
            Shoot(540, 1500);
            Assert.False(Has<PrimeExplodeBubble>(shooter));
            // The first shot has to take away more than five cells.
            Assert.True(shooter.Board.GetSize() < before - 5);
            before = shooter.Board.GetSize();
            Shoot(275, 1500);
            Assert.False(Has<ThreeWayBlastBubble>(shooter));
            Assert.True(shooter.Board.GetSize() < before);
        }

        [Fact]
        public void WildcardTakesTheShotsColourAndWoodDropsWithItsAnchor()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, ". . . . R 44 . . . . B", ". . . 40"));
            var wildcard = Find<WildcardBubble>(shooter);
            var wood = Find<WoodBubble>(shooter);
            // The wildcard starts with no colour. It takes Red from the shot, because the queue
            // starts with Reds.
            Assert.Equal(BubbleColorMask.None, wildcard.bubbleColorMask);
            Shoot(540, 1500);
            Assert.Equal(BubbleColorMask.Red, wildcard.bubbleColorMask);
            Assert.True(wildcard.isPopped);
            Assert.True(wood.isDropped);
            // The wildcard pops and the wood drops with it, leaving a single cell.
            Assert.Equal(1, shooter.Board.GetSize());
        }

        [Fact]
        public void SuperFillBoughtInLevelThenNorthVSplitAndBounceSupersFire()
        {
            // Each super gets its own fresh level. Host.Reset at the end of each pass clears the
            // game before the next PlayGym boots.
            foreach (var (super, type) in new[] { ("North", typeof(NorthSuperBubble)), ("V Split", typeof(VeeSuperBubble)), ("Bounce", typeof(BounceSuperBubble)) })
            {
                var level = Level("PopBubbles", 9, "B Y G B Y G B Y G B Y", "Y G B Y G B Y G B Y", "G B Y G B Y G B Y G B", "Y G B Y G B Y G B Y");
                // Requiring 20 super bubbles keeps the meter from filling through play. It fills
                // only because of the purchase.
                level.LannodexData = new QuameVio.BubbleShooter.LannodexLevelData { SuperType = super, SuperColor = "Red", SuperBubblesRequired = 20 };
                LannodexBubbleShooter shooter = PlayGym(level);
                MivilinInventory.AddCoins(1000, CoinEffector.OTHER);
                Run("click LannodexGameplayHud/SuperMeterHud/m_superActivateButton");
                Run("wait 1");
                Run("click BuyBoosterPopup(Clone)/confirmButton");
                Run("wait 1");
                Assert.Equal(1f, shooter.super.fillValue);
                Run("click LannodexGameplayHud/SuperMeterHud/m_superActivateButton");
                Run("wait 1");
                Assert.IsType(type, shooter.BubbleQueue.activeBubble);
                int before = shooter.Board.GetSize();
                Shoot(type == typeof(BounceSuperBubble) ? 300 : 540, 1500);   // the bounce super flies off the side walls only
                Run("wait 3");
                // The super's name is the assertion message, so a failure shows which super fell
                // short.
                Assert.True(shooter.Board.GetSize() < before - 3, super);
                Host.Reset();
            }
        }

        [Fact]
        public void FogPopsBesideALandingAndACoverTakesAMatchInsteadOfItsBubble()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "R+47 R R . . Y+43 . . . . B"));
            // The bubble under the cover is read before any shot, so the same object can still be
            // checked after the cover is gone.
            IBubble covered = shooter.Board.GetCell(0, 0, 0);
            Shoot(540, 1500);
            Assert.False(Has<FogBubble>(shooter));
            Assert.NotNull(shooter.Board.GetCell(5, 0, 0));
            Shoot(237, 1500);
            Assert.Null(shooter.Board.GetCell(1, 0, 0));
            Assert.False(covered.isPopped);
            Assert.False(Has<CoverBubble>(shooter));
        }

        [Fact]
        public void DuplicatorTakesTheColourOfAShotLandingInIt()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "B Y G B Y G B Y G B Y", ". . . . 53"));
            var duplicator = Find<LannodexDuplicatorBubble>(shooter);
            // The shot's colour is read before Shoot, because the queue moves on to the next
            // bubble once it has fired.
            BubbleColorMask shot = shooter.BubbleQueue.activeBubble.bubbleColorMask;
            Assert.Equal(BubbleColorMask.None, duplicator.bubbleColorMask);
            Shoot(500, 1500);
            Assert.Equal(shot, duplicator.bubbleColorMask);
            // The board holds 12 cells after the shot lands in the duplicator.
            Assert.Equal(12, shooter.Board.GetSize());
        }

        [Fact]
        public void DroppedTripleDentGumJoinsTheQueue()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, ". . . . R R . . . . B", ". . . . 52"));
            Shoot(620, 1500);
            Run("wait 2");
            Assert.False(Has<TripleDentGumBubble>(shooter));
            // After dropping, the gum bubble is no longer on the board but sits in the queue.
            Assert.Contains(shooter.BubbleQueue.bubbles, b => b is TripleDentGumBubble);
        }

        [Fact]
        public void FreeFloatingBubbleRisesWhileNothingElseTouchesIt()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "B . . . . . . . . . B", ". . . . . . . . . .", ". . . . . . 100:G"));
            var floating = Find<FreeFloatingBubble>(shooter);
            Shoot(237, 1500);
            Run("wait 2");
            Assert.False(floating.isDropped);
            // The free-floating bubble neither drops nor stays below: it ends up in row 0.
            Assert.Equal(0, floating.row);
        }

        [Fact]
        public void FreeFloatingBubbleAtTheRightEdgeBesideAStuckOneEndsTheTurn()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "B . . . . . . . . 100:G 100:G"));
            Shoot(237, 1500);
            Run("wait 3");
            // An empty TurnLocks list means no lock held the turn open after the shot.
            Assert.Empty(((MivilinBoard)shooter.Board).TurnLocks);
        }

        [Fact]
        public void FreeFloatingBubbleAtTheRightEdgeIsNotHeldByTheNextRowsFirstBubble()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "B", "B", "B . . . . . . . . . 100:G", "Y"));
            var floating = Find<FreeFloatingBubble>(shooter);
            Shoot(540, 1500);
            Run("wait 2");
            // Compares (col, row) as a tuple. The bubble must have left column 10 of row 2.
            Assert.NotEqual((10, 2), (floating.col, floating.row));
        }

        [Fact]
        public void AMatchBesideThemRevealsTheIceFliesTheButterflyAndRerollsTheMirror()
        {
            // Three specials share one test. Each case builds its own level after the Host.Reset
            // at the end of the previous pass.
            foreach (string special in new[] { "87", "Y+92", "Y+49" })
            {
                // The special sits at column 2, just right of the two Reds that the shot at x =
                // 237 matches.
                LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, "R R " + special + " B Y G B Y G B Y"));
                Shoot(237, 1500);
                Run("wait 2");
                if (special == "87")
                    Assert.Equal(BubbleColorMask.Red, Find<LannodexIceBubble>(shooter).bubbleColorMask);
                else if (special == "Y+92")
                {
                    Assert.NotEqual(2, Find<ButterflyBubble>(shooter).col);   // it flies to a random bubble near it
                    Assert.Equal(BubbleColorMask.Yellow, shooter.Board.GetCell(2, 0, 0).bubbleColorMask);
                }
                else
                    Assert.NotEqual(BubbleColorMask.Yellow, Find<LannodexMagicMirrorBubble>(shooter).bubbleColorMask);
                Host.Reset();
            }
        }

        [Fact]
        public void DoubleColourBubbleMatchesEitherColour()
        {
            LannodexBubbleShooter shooter = PlayGym(Level("PopBubbles", 9, ". . . . R 12 . . . . B"));
            var twoColours = Find<QuameVio.Lannodex.Bubbles.DoubleColorBubble>(shooter);
            // The mask equals the Red LeftColor and Blue RightColor defaults that Specials writes
            // for every numbered bubble.
            Assert.Equal(BubbleColorMask.Red | BubbleColorMask.Blue, twoColours.bubbleColorMask);
            Shoot(540, 1500);
            Assert.True(twoColours.isPopped);
            // Matching either colour pops the double-colour bubble, and one cell is left.
            Assert.Equal(1, shooter.Board.GetSize());
        }
    }
}
