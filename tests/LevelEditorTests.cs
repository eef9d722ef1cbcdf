// The level editor ("LannodexLevelEditor"): each job from the start's commands, then the rules they rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>
    /// Each test opens the LannodexLevelEditor scene through OpenEditor and drives it with commands
    /// at screen pixels.
    /// </summary>
    public class LevelEditorTests : World
    {
        // Board cells of level_901 (4 rows, board top at y 8.8 after Bottom) in screen pixels of the 1080x1920 screen.
        const string Cell00 = "60 1757";
        /// <summary>
        /// This is cell (5,5). From (60, 1757) cells step 96 pixels across and 83.2 down, and odd
        /// rows shift half a cell: 60 + 5.5 × 96 = 588 and 1757 − 5 × 83.2 = 1341. The same rule
        /// gives (396, 1341) for cell (3,5).
        /// </summary>
        const string Cell55 = "588 1341";

        /// <summary>
        /// Receives what the commands write, such as the screen listing.
        /// </summary>
        readonly StringWriter m_output = new StringWriter();
        /// <summary>
        /// Holds the log lines of this test; tests look for messages such as "No bubble prefab" or
        /// "[exception]" here.
        /// </summary>
        readonly List<string> m_log = new List<string>();

        LannodexLevelEditor OpenEditor(string level = "level_901")
        {
            // The handler is kept in a variable so that the same delegate instance can be removed.
            // off is declared null first so that the lambda can remove itself.
            System.Action<string> add = m_log.Add;
            System.Action off = null;
            off = () => { Host.Log -= add; Host.OnReset -= off; };
            Host.Log += add;
            // On the Host's reset, both handlers are removed, so a later test's log does not reach
            // this list.
            Host.OnReset += off;
            BootGame();
            // A null level skips setting lastLoadedLevelKey, as WeightOfANewLevelFollowsItsField
            // does to start from a new level.
            if (level != null)
                PlayerPrefs.SetString("lastLoadedLevelKey", level);
            Run("scene LannodexLevelEditor");
            return Object.FindObjectOfType<LannodexLevelEditor>();
        }

        /// <summary>
        /// Runs each command in order and writes its output to m_output.
        /// </summary>
        void Run(params string[] lines)
        {
            foreach (string line in lines)
                Commands.Run(line, m_output);
        }

        static IBubble At(LevelEditor editor, int col, int row)
        {
            return editor.board.GetCell(VectorHex.FromColumnRowCoordinates(col, row), 0);
        }

        [Fact]
        public void LoadedLevelIsDrawnOnTheGrid()
        {
            LannodexLevelEditor editor = OpenEditor();
            // level_901 draws 42 bubbles, with a red at (0,0).
            Assert.Equal(42, editor.board.cells.Length);
            Assert.Equal(BubbleColorMask.Red, At(editor, 0, 0).bubbleColorMask);
            Assert.Equal("level_901", editor.levelName.text);
            string screen = Commands.Screen();
            Assert.Contains("RedArt(Poolable) [Red]", screen);
            Assert.Contains("GridCircle1(Clone)", screen);
        }

        [Fact]
        public void ALevelKeepsEveryBubbleTypeOfTheGameplayTable()
        {
            LannodexLevelEditor editor = OpenEditor("level_1");
            Assert.Contains(editor.board.cells, b => b is WoodBubble);
            Assert.DoesNotContain(m_log, l => l.Contains("No bubble prefab"));
        }

        [Fact]
        public void PaintablesPaintTheCellUnderTheMouse()
        {
            LannodexLevelEditor editor = OpenEditor();
            // x 5 lies left of cell (0,0), off the grid, so the paint does not hover there.
            // Released over Cell00, it does hover.
            Run("click BluePaint", "release 5 1757");
            Assert.False(editor.activePaint1.isHovering);
            Run("release " + Cell00);
            Assert.True(editor.activePaint1.isHovering);
            Run("tap " + Cell00);
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);
            Assert.Equal("blue", editor.inkSlots.slot1Image.sprite.name);

            Run("click RemoveBubblePaint", "tap " + Cell00);
            Assert.Null(At(editor, 0, 0));
            // Removing the bubble at (0,0) takes the board from 42 to 41.
            Assert.Equal(41, editor.board.cells.Length);

            Run("click RandomsTab", "click Random1", "tap " + Cell00);
            var random = (ColoredBubble)At(editor, 0, 0);
            Assert.True(random.isRandomizable);

            Run("click FreezeBallPaint", "tap " + Cell00);
            Assert.Contains(editor.board.cells, b => b is FreezeBallBubble);

            Run("click NpcBubblesTab", "click NpcPaintables/NpcBubblePaintable(Clone)", "tap " + Cell55);
            // Painting an NPC bubble at (5,5) brings the board to seven NPC bubbles.
            Assert.Equal(7, editor.board.cells.Count(b => b is NpcBubble));

            // the right ink slot: a right click picks it, the right mouse button paints with it
            Run("click BluePaint", "rightclick GreenPaint", "tap " + Cell00 + " right");
            Assert.Equal("green", editor.inkSlots.slot2Image.sprite.name);
            Assert.Equal(BubbleColorMask.Green, At(editor, 0, 0).bubbleColorMask);
            // a drag with the right button is one undo step
            Run("tap " + Cell00, "press " + Cell00 + " right", "drag " + Cell00 + " right", "release " + Cell00 + " right");
            // The left tap painted blue and the right drag painted green. One Undo takes back the
            // whole drag and leaves blue.
            editor.Undo();
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);
        }

        [Fact]
        public void LevelValuesFollowTheirControls()
        {
            LannodexLevelEditor editor = OpenEditor();
            ILevelData data = editor.levelData;

            // The next super colour after the loaded one is Teal.
            Run("click TuningTab", "click NextSuperColorButton");
            Assert.Equal("Teal", data.LannodexData.SuperColor);
            BubbleColorMask first = data.startingBubbles[0];
            Run("click StartingBubble1");
            Assert.NotEqual(first, data.startingBubbles[0]);
            // The button's label shows the new starting colour's name in capitals.
            Assert.Equal(data.startingBubbles[0].ToString().ToUpper(), Host.Find("StartingBubble1/ColorName").GetComponent<Text>().text);
            short count = data.bubbleCount;
            Run("click BubbleCounter/plusButton");
            // The plus button raises the bubble count by one.
            Assert.Equal(count + 1, data.bubbleCount);
            Run("type purpleWeight 3");
            Assert.Equal(3f, data.colorWeights.First(w => w.color == BubbleColorMask.Purple).weight);

            Run("click RandomsTab", "click Random2/randomMethodButton");
            // Random2 is colorRandomizers[1], one below its number; its method button switches to
            // PER_DRAW and shows the complement option.
            Assert.Equal(RandomMethod.PER_DRAW, data.colorRandomizers[1].randomMethod);
            Assert.True(Host.Find("Random2ComplementOnce").activeInHierarchy);
            Run("type Random2/blueInputField 5");
            Assert.Equal(5f, data.colorRandomizers[1].blueRandomWeight);

            Run("choose GameModeDropdown BossOnly");
            Assert.Equal("BossOnly", data.GameMode);
            // The wait gives the boss mode's segment lines time to be drawn.
            Run("wait 0.2");
            Assert.Contains("SegmentLine(Clone)", Commands.Screen());
            Run("choose SuperDropdown V Split", "type SuperQuantity 12");
            Assert.Equal("V Split", data.LannodexData.SuperType);
            Assert.Equal(12, data.LannodexData.SuperBubblesRequired);
            Run("click BossOptionsTab");
            Run("type FreezeBallsRequired 4");
            Assert.Equal(4, data.LannodexData.FreezeBallsRequired);
            Run("choose LocationDropdown Azrael's Lair");
            Assert.Equal("Azrael's Lair", data.LannodexData.Location);
            Run("type CounterAttackTwo/m_numberOfAttacksInputField 5");
            // CounterAttackTwo's field sets BossCounterAttacks[2].
            Assert.Equal(5, data.LannodexData.BossCounterAttacks[2].numberOfAttacks);

            // a level loaded while the counter attacks show keeps its own, not the fields shown before
            editor.Load(LevelLoader.Instance.DataPath + "GymLevels/gym_specials_boss");
            CounterAttackSetting loaded = editor.levelData.LannodexData.BossCounterAttacks[0];
            Assert.True(loaded.enabled);
            Assert.Equal(100, loaded.healthPercent);
            Assert.Equal(1, loaded.numberOfAttacks);
        }

        [Fact]
        public void WeightOfANewLevelFollowsItsField()
        {
            // With no level key, the editor starts a new level, and the weight field still writes
            // into its data.
            LannodexLevelEditor editor = OpenEditor(null);
            Run("click TuningTab", "type purpleWeight 3");
            Assert.Equal(3f, editor.levelData.colorWeights.First(w => w.color == BubbleColorMask.Purple).weight);
        }

        [Fact]
        public void BoardToolsChangeTheBoardAndUndoRedoStepThroughThem()
        {
            LannodexLevelEditor editor = OpenEditor();
            Run("click BluePaint", "tap " + Cell00, "click YellowPaint", "tap " + Cell00);
            Assert.Equal(BubbleColorMask.Yellow, At(editor, 0, 0).bubbleColorMask);
            // Ctrl+Z undoes one paint at a time (yellow to blue to red); Ctrl+Shift+Z redoes to
            // blue.
            Run("key LeftControl Z");
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);
            Run("key LeftControl Z");
            Assert.Equal(BubbleColorMask.Red, At(editor, 0, 0).bubbleColorMask);
            Run("key LeftControl LeftShift Z");
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);

            Run("click trimButton", "click topButton", "click bottomButton", "click randomizeButton", "click redrawButton");
            // Trim, top, bottom, randomize and redraw on level_901 keep all 42 bubbles.
            Assert.Equal(42, editor.board.cells.Length);

            // select, copy and paste with the selection tool
            Run("click mSelectionToolButton", "press 40 1780", "drag 170 1720", "release 170 1720", "key LeftControl C");
            Assert.Equal(2, editor.ViewModel.Clipboard.BubbleData.Length);
            // The clipboard is turned and flipped, then pasted at cell (5,5), adding two bubbles
            // (44). Ctrl+X cuts them back out (42).
            Run("click mRotateClockwiseButton", "click mHorizontalFlipButton", "release " + Cell55, "key LeftControl V");
            Assert.Equal(44, editor.board.cells.Length);
            Run("key LeftControl X");
            Assert.Equal(42, editor.board.cells.Length);
            // A second click on the selection tool turns it off before the clear and new buttons
            // are used.
            Run("click mSelectionToolButton");

            Run("click clearButton");
            Assert.Empty(editor.board.cells);
            Run("click newButton");
            Assert.Equal("", editor.levelName.text);
            // A new level has an empty name and 30 bubbles.
            Assert.Equal(30, editor.levelData.bubbleCount);
        }

        [Fact]
        public void RotatingOrPastingBeforeAnyCopyLeavesTheBoard()
        {
            LannodexLevelEditor editor = OpenEditor();
            Run("click mSelectionToolButton", "click mRotateClockwiseButton", "click mHorizontalFlipButton");
            // Rotate, flip and paste with nothing copied leave all 42 bubbles and log no
            // exception.
            Run("press 40 1780", "drag 170 1720", "release 170 1720", "key LeftControl V");
            Assert.Equal(42, editor.board.cells.Length);
            Assert.DoesNotContain(m_log, l => l.Contains("[exception]"));
        }

        [Fact]
        public void PlayLogsThatSavingNeedsTheEditorThenTestPlaysTheLevelAndComesBack()
        {
            OpenEditor("level_0");
            try
            {
                Run("click playButton");
                // Play logs that saving is only supported in the editor, then test-plays the
                // loaded level with isTesting and levelFileName set.
                Assert.Contains(m_log, l => l.Contains("Only supported in the Editor"));
                Assert.True(BaseGameInitializer.GetLevelConfiguration("isTesting", false));
                Assert.Equal("level_0", BaseGameInitializer.GetLevelConfiguration<string>("levelFileName"));
                Assert.True(Host.RunUntil(() => Object.FindObjectOfType<LannodexTestGame>() != null, 10f));
                // This is the same straight-up shot that wins level 0 in GameplayTests.
                Run("wait 2", "press 540 288", "drag 540 1500", "release 540 1500");

                // the test game's win popup closes by itself and the editor loads the level played again
                Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LannodexLevelEditor" && Object.FindObjectOfType<LannodexLevelEditor>() != null, 30f));
                Run("wait 1");
                Assert.Equal("level_0", Object.FindObjectOfType<LannodexLevelEditor>().levelName.text);
            }
            finally
            {
                // the editor never clears its test flag (the game's own slip); later tests start from a plain game
                BaseGameInitializer.SetLevelConfiguration("isTesting", false);
            }
        }

        [Fact]
        public void TheReadmesLevelTestPlaysAndPauseComesBack()
        {
            OpenEditor();
            try
            {
                Run("click playButton");
                // The ?. makes a missing shooter compare as not equal, so the wait continues until
                // the level is ready to shoot.
                Assert.True(Host.RunUntil(() => Object.FindObjectOfType<LannodexBubbleShooter>()?.GetComponent<PlayMakerFSM>().ActiveStateName == "Wait For Shot", 10f));
                // Pausing during a test play returns to the editor with the level that was played,
                // here level_901.
                Run("wait 3", "click pauseButton");
                Assert.True(Host.RunUntil(() => Object.FindObjectOfType<LannodexLevelEditor>() != null, 10f));
                Run("wait 1");
                Assert.Equal("level_901", Object.FindObjectOfType<LannodexLevelEditor>().levelName.text);
            }
            finally
            {
                BaseGameInitializer.SetLevelConfiguration("isTesting", false);
            }
        }

        [Fact]
        public void SelectionTurnsAndFlipsOnTheHexGrid()
        {
            // Three selected cells and two bubbles: type 1 at (0,0) and type 2 at (1,0).
            var selection = new LevelEditorSelection(
                new[] { VectorHex.FromColumnRowCoordinates(0, 0), VectorHex.FromColumnRowCoordinates(1, 0), VectorHex.FromColumnRowCoordinates(0, 1) },
                new[] { Pair(1, 0, 0), Pair(2, 1, 0) });

            LevelEditorSelection turned = selection.RotateClockwise();
            // A turn keeps three distinct cells and shifts them so that no coordinate is negative.
            Assert.Equal(3, turned.SelectionPositions.Distinct().Count());
            Assert.All(turned.SelectionPositions, p => Assert.True(p.col >= 0 && p.row >= 0));
            // six turns clockwise, or a turn each way, give the selection back
            LevelEditorSelection back = selection;
            for (int i = 0; i < 6; i++)
                back = back.RotateClockwise();
            Assert.Equal(Cells(selection), Cells(back));
            Assert.Equal(Cells(selection), Cells(selection.RotateClockwise().RotateCounterClockwise()));
            // a flip mirrors left and right within the row; flipping twice gives it back
            LevelEditorSelection flipped = selection.FlipHorizontally();
            // Row 0 of the selection spans columns 0 and 1, so a flip moves the type 2 bubble from
            // column 1 to column 0.
            Assert.Equal(0, (int)flipped.BubbleData.First(b => b.bubbleType == 2).bubbleData["col"]);
            Assert.Equal(Cells(selection), Cells(flipped.FlipHorizontally()));
            Assert.Equal(Cells(selection), Cells(selection.FlipVertically().FlipVertically()));
            // the original is left as it was
            Assert.Equal(1, (int)selection.BubbleData[1].bubbleData["col"]);
        }

        [Fact]
        public void TimeLordUndoesAndRedoesAndDropsTheRedoBranchOnANewSnapshot()
        {
            LannodexLevelEditor editor = OpenEditor();
            // Snapshots are red, then blue, then teal. Two undos reach red, and the third stays at
            // red.
            Run("click BluePaint", "tap " + Cell00, "click TealPaint", "tap " + Cell00);
            editor.Undo();
            editor.Undo();
            editor.Undo();   // past the first snapshot: stays there
            Assert.Equal(BubbleColorMask.Red, At(editor, 0, 0).bubbleColorMask);
            // Redo returns to blue; painting green then replaces the teal step.
            editor.Redo();
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);
            Run("click GreenPaint", "tap " + Cell00);
            editor.Redo();   // the teal step was dropped
            Assert.Equal(BubbleColorMask.Green, At(editor, 0, 0).bubbleColorMask);
            editor.Undo();
            Assert.Equal(BubbleColorMask.Blue, At(editor, 0, 0).bubbleColorMask);
        }

        [Fact]
        public void RandomizeDrawsBySlotWeightsAndTrimKeepsRowParity()
        {
            LannodexLevelEditor editor = OpenEditor();
            // After clearing, Random1 paints cells (5,5) and (3,5), the slot drawn from below.
            Run("click clearButton", "click RandomsTab", "click Random1", "tap " + Cell55, "tap 396 1341");
            ColorRandomizer slot = editor.levelData.colorRandomizers[0];
            // Only green and yellow have weight, so every draw must be one of them.
            slot.blueRandomWeight = slot.redRandomWeight = 0f;
            slot.greenRandomWeight = slot.yellowRandomWeight = 1f;

            // PER_LEVEL: one colour for the whole slot, from the colours with a weight
            slot.randomMethod = RandomMethod.PER_LEVEL;
            for (int i = 0; i < 5; i++)
            {
                editor.Randomize();
                // PER_LEVEL gives both cells the same colour on each of the five draws.
                Assert.Equal(At(editor, 3, 5).bubbleColorMask, At(editor, 5, 5).bubbleColorMask);
                Assert.Contains(At(editor, 5, 5).bubbleColorMask, new[] { BubbleColorMask.Green, BubbleColorMask.Yellow });
            }
            // PER_DRAW: each bubble draws; the complement is never the active colour
            slot.randomMethod = RandomMethod.PER_DRAW;
            slot.greenRandomWeight = 0f;
            slot.purpleRandomWeight = 1f;
            // Under PER_DRAW, green's weight is now 0 and purple's 1, so a cell draws yellow or
            // purple.
            editor.Randomize();
            Assert.Contains(At(editor, 3, 5).bubbleColorMask, new[] { BubbleColorMask.Yellow, BubbleColorMask.Purple });
            for (int i = 0; i < 5; i++)
                Assert.NotEqual(slot.GetRandomColor(), slot.GetRandomComplementEach());

            // trim removes an even number of empty rows above (odd rows stay odd) and every empty row below
            editor.Trim();
            // Rows 0 to 4 are empty above row 5. Four rows, an even number, are removed, so row 5
            // becomes odd row 1. The rows below it go as well, leaving 2 rows.
            Assert.NotNull(At(editor, 5, 1));
            Assert.NotNull(At(editor, 3, 1));
            Assert.Equal(2, editor.board.rowCount);
        }

        /// <summary>
        /// Builds a bubble entry holding only its type and its "col" and "row".
        /// </summary>
        static BubbleTypeBubbleDataPair Pair(int type, int col, int row)
        {
            return new BubbleTypeBubbleDataPair { bubbleType = type, bubbleData = new Dictionary<string, object> { { "col", col }, { "row", row } } };
        }

        /// <summary>
        /// Sorts cells and bubbles into one string, so selections compare equal whatever order they
        /// list them in.
        /// </summary>
        static string Cells(LevelEditorSelection selection)
        {
            return string.Join(" ", selection.SelectionPositions.Select(p => p.col + "," + p.row).OrderBy(s => s))
                + " | " + string.Join(" ", selection.BubbleData.Select(b => b.bubbleType + ":" + b.bubbleData["col"] + "," + b.bubbleData["row"]).OrderBy(s => s));
        }
    }
}
