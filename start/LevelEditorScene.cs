// The "LannodexLevelEditor" scene builder (see Builders): the LannodexLevelEditor object with its board, grid drawer,
// views, ink slots and every paintable of the first commit, and the prefabs and bubble database the editor uses.
// Bubble type ids of the editor's BubbleDatabase (the first commit's asset is missing): 0 random fallback, 1 coloured,
// 2 item, 33 NPC, and every bubble of the gameplay scene's table (GameplayBubbles.Types) that a level may hold; the paint
// tools offer fewer.
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using QuameVio.Lannodex.LevelEditor;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    /// <summary>
    /// Registers the level editor's prefab factories and scene, and builds the scene at runtime:
    /// camera, bubble database, paint panels, tuning controls and views, all wired into one
    /// LannodexLevelEditor.
    /// </summary>
    public static class LevelEditorScene
    {
        /// <summary>
        /// Used by Register for Host.RegisterScene; the gameplay scene name given to the editor
        /// comes from GameplayScene instead.
        /// </summary>
        public const string SceneName = "LannodexLevelEditor";

        /// <summary>Bubble type id → the bubble class of its prefab (Resources "LevelEditor/Bubbles/&lt;class&gt;").</summary>
        public static readonly (int type, Type bubble)[] EditorBubbles = new (int type, Type bubble)[]
        {
            (BubbleTypes.RANDOM_BUBBLE, typeof(ColoredBubble)),
            (BubbleTypes.Regular, typeof(ColoredBubble)),
            (2, typeof(ItemBubble)),
            (33, typeof(NpcBubble)),
        }.Concat(GameplayBubbles.Types).ToArray();

        /// <summary>
        /// Six colours in a fixed order; this order decides the order of the colour paint buttons,
        /// the coloured bubbles' art pairs and the starting-bubble icons.
        /// </summary>
        static readonly BubbleColorMask[] Colors =
        {
            BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Yellow, BubbleColorMask.Green, BubbleColorMask.Teal, BubbleColorMask.Purple
        };

        /// <summary>
        /// Prefab factories are registered before the scene: bubble prefabs, art prefabs per bubble
        /// class, per colour and for Random, then the fixed editor prefabs, and finally Build for
        /// the scene name.
        /// </summary>
        public static void Register()
        {
            foreach (var (type, bubble) in EditorBubbles)
            {
                // Each foreach iteration has its own bubble variable, so each lambda builds its
                // own class; ColoredBubble appears under two ids, so its path is registered once
                // per entry.
                Host.RegisterPrefab(BubblePath(bubble), () => Bubble(bubble));
            }
            foreach (var (type, bubble) in EditorBubbles)
                RegisterArt(bubble.Name);
            foreach (BubbleColorMask color in Colors)
                RegisterArt(color.ToString());
            RegisterArt("Random");
            Host.RegisterPrefab("LevelEditor/NpcArt", () => Make.Object("NpcArt", null, typeof(SpriteRenderer)));
            Host.RegisterPrefab("LevelEditor/Board", () => Make.Object("Board", null, typeof(Board)));
            Host.RegisterPrefab("LevelEditor/GhostBoard", () => Make.Object("GhostBoard", null, typeof(Board)));
            Host.RegisterPrefab("LevelEditor/GridCircle1", () => Make.Object("GridCircle1", null, typeof(SpriteRenderer)));
            Host.RegisterPrefab("LevelEditor/GridCircle2", () => Make.Object("GridCircle2", null, typeof(SpriteRenderer)));
            // The drawer's circle prefabs are loaded when the factory runs, not when it is
            // registered; both circle paths are registered just above.
            Host.RegisterPrefab("LevelEditor/BoardGridDrawer", () =>
            {
                GameObject go = Make.Object("BoardGridDrawer");
                BoardGridDrawer drawer = go.AddComponent<BoardGridDrawer>();
                drawer.circle1Prefab = Resources.Load<GameObject>("LevelEditor/GridCircle1");
                drawer.circle2Prefab = Resources.Load<GameObject>("LevelEditor/GridCircle2");
                return go;
            });
            Host.RegisterPrefab("LevelEditor/SegmentLine", () => Make.Object("SegmentLine", null, typeof(SpriteRenderer)));
            Host.RegisterPrefab("LevelEditor/WillEraseIndicator", () => Make.Object("WillEraseIndicator", null, typeof(SpriteRenderer)));
            // The NPC paint button template uses bubble type 33, the id EditorBubbles gives to
            // NpcBubble; Build's generator loads it by this path.
            Host.RegisterPrefab("LevelEditor/NpcBubblePaintable", () =>
            {
                GameObject go = Make.Object("NpcBubblePaintable", null, typeof(Image));
                NpcBubblePaintable paintable = go.AddComponent<NpcBubblePaintable>();
                paintable.bubbleType = 33;
                Make.Set(paintable, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                Make.Set(paintable, "m_iconKey", "npc");
                Make.Set(paintable, "m_clickOnly", true);
                return go;
            });
            // Build runs only when the host loads this scene name, after every prefab factory
            // above has been registered.
            Host.RegisterScene(SceneName, Build);
        }

        // A bubble prefab: a coloured one holds an art prefab for each colour, shown under its "Art" child.
        static GameObject Bubble(Type bubbleType)
        {
            // The root holds a CircleCollider2D and an Art child that becomes artPlacement; the
            // cast to BaseBubble throws for any type in EditorBubbles that does not derive from
            // it.
            GameObject go = Make.Object(bubbleType.Name, null, typeof(CircleCollider2D));
            Transform placement = Make.Object("Art", go.transform).transform;
            Component bubble = go.AddComponent(bubbleType);
            ((BaseBubble)bubble).artPlacement = placement;
            if (bubble is ColoredBubble)
            {
                // One pair per entry of Colors, each holding that colour's art prefab and the
                // shared Art placement; for example, Red loads LevelEditor/BubbleArt/Red.
                var pairs = new List<ColorGameObjectPlacement>();
                foreach (BubbleColorMask color in Colors)
                    pairs.Add(new ColorGameObjectPlacement(color, Resources.Load<GameObject>("LevelEditor/BubbleArt/" + color), placement));
                Make.Set(bubble, "artPrefabPairs", pairs.ToArray());
                Make.Set(bubble, "randomBubbleArtPrefab", Resources.Load<GameObject>("LevelEditor/BubbleArt/Random"));
            }
            if (bubble is NpcBubble)
            {
                Make.Set(bubble, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                // NPC art goes on the Art child itself, with a single art entry whose id is
                // "default" and which points at the NpcArt prefab.
                NPCBubbleArt npcArt = placement.gameObject.AddComponent<NPCBubbleArt>();
                Make.Set(npcArt, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                Make.Set(npcArt, "m_artPrefabs", new[] { new NPCBubbleArt.ArtData { id = "default", resourcePath = "LevelEditor/NpcArt" } });
            }
            // its own prefab fields (artPrefab, m_artPrefab, m_bubbleArtPrefab, effects): the art named after its class
            for (Type t = bubbleType; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Prefab") && field.Name != "randomBubbleArtPrefab")
                        field.SetValue(bubble, Resources.Load<GameObject>("LevelEditor/BubbleArt/" + bubbleType.Name));
            // By now the reflection walk has filled every GameObject field whose name ends in
            // Prefab, declared on the class or any base short of MonoBehaviour, except
            // randomBubbleArtPrefab; the walk reaches a null type and throws if the class does not
            // derive from MonoBehaviour.
            return go;
        }

        /// <summary>
        /// Registers the factory for one art prefab; for example, "Red" gives path
        /// LevelEditor/BubbleArt/Red, an object named RedArt and a sprite loaded from Bubbles/Red.
        /// </summary>
        static void RegisterArt(string name)
        {
            Host.RegisterPrefab("LevelEditor/BubbleArt/" + name, () =>
            {
                GameObject art = Make.Object(name + "Art", null, typeof(BasePoolable), typeof(Animator), typeof(Spine.Unity.SkeletonAnimation));
                art.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Bubbles/" + name);
                return art;
            });
        }

        /// <summary>
        /// For example, typeof(NpcBubble) gives "LevelEditor/Bubbles/NpcBubble"; Register and Build
        /// both use this method, so the registered and loaded paths agree.
        /// </summary>
        public static string BubblePath(Type bubble)
        {
            return "LevelEditor/Bubbles/" + bubble.Name;
        }

        /// <summary>
        /// Creates the camera and event system, builds the bubble database, then creates the
        /// inactive editor root, its panels and views, wires them into LannodexLevelEditor, adds
        /// the FSM and activates the root last.
        /// </summary>
        static void Build()
        {
            GameObject camera = Make.Object("Main Camera", null, typeof(Camera));
            camera.GetComponent<Camera>().orthographicSize = 10f;
            // The camera sits 10 units back on z, looking at the plane where the board is placed.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Make.Object("EventSystem", null, typeof(EventSystem));

            // The database is created in memory with one pair per EditorBubbles entry: the id and
            // the prefab loaded from BubblePath; both coloured ids point at the same prefab.
            BubbleDatabase bubbles = ScriptableObject.CreateInstance<BubbleDatabase>();
            var pairs = new List<BubbleDatabase.BubbleTypePrefabPair>();
            foreach (var (type, bubble) in EditorBubbles)
                pairs.Add(new BubbleDatabase.BubbleTypePrefabPair { bubbleType = type, prefab = Resources.Load<GameObject>(BubblePath(bubble)) });
            Make.Set(bubbles, "m_bubbles", pairs.ToArray());

            // The editor object stays inactive until everything it finds in Awake exists.
            GameObject root = Make.Object("LevelEditor");
            // Everything below is added under this inactive root, and the root is switched back on
            // only at the end of Build.
            root.SetActive(false);
            GameObject canvas = Make.Object("Canvas", root.transform, typeof(Canvas));
            GameObject boardPlacement = Make.Object("BoardPlacement", root.transform);
            // The board is moved 5.5 units left; the segment separator is placed under this same
            // transform.
            boardPlacement.transform.position = new Vector3(-5.5f, 0f, 0f);

            // Ink buttons, grouped in panels as the editor's tabs show them.
            GameObject obstacles = Make.Object("ObstaclesPanel", canvas.transform, typeof(RectTransform));
            // One colour paint per colour, named for example RedPaint with icon key "red", and all
            // of them using the Regular bubble type.
            foreach (BubbleColorMask color in Colors)
            {
                ColoredBubblePaintable colored = Paintable<ColoredBubblePaintable>(obstacles, color + "Paint", BubbleTypes.Regular, color.ToString().ToLower(), false);
                colored.color = color;
            }
            // Paintable applies the bubble type only when the component is a BubblePaintable, so
            // whether -1 is used here depends on RemoveBubblePaintable's base class.
            Paintable<RemoveBubblePaintable>(obstacles, "RemoveBubblePaint", -1, "remove", false);
            Paintable<RemoveBubbleLayerPaintable>(obstacles, "RemoveLayerPaint", BubbleTypes.Regular, "removeLayer", false);
            Paintable<BubblePaintable>(obstacles, "ItemPaint", 2, "item", true);
            Paintable<RetractableSpikeBubblePaintable>(obstacles, "RetractableSpikePaint", 95, "retractableSpike", true);
            Paintable<VanishingBubblePaintable>(obstacles, "VanishingPaint", 97, "vanishing", true);
            Paintable<DoubleColorPaintable>(obstacles, "DoubleColorPaint", 12, "doubleColor", true);
            Paintable<FogBubblePaintable>(obstacles, "FogPaint", 43, "fog", true);
            Paintable<FreeFloatingBubblePaintable>(obstacles, "FreeFloatingPaint", 100, "freeFloating", true);
            Paintable<FreezeBallPaintable>(obstacles, "FreezeBallPaint", 45, "freezeBall", true);
            Paintable<GhostBubblePaintable>(obstacles, "GhostPaint", 46, "ghost", true);
            Paintable<CoverBubblePaintable>(obstacles, "CoverPaint", 47, "cover", true);
            Paintable<ThreeWayBlastBubblePaintable>(obstacles, "ThreeWayBlastPaint", 48, "threeWayBlast", true);
            Paintable<LannodexMagicMirrorPaintable>(obstacles, "MagicMirrorPaint", 49, "magicMirror", true);
            Paintable<MagicCauldronBubblePaintable>(obstacles, "MagicCauldronPaint", 50, "magicCauldron", true);
            Paintable<PrimeExplodeBubblePaintable>(obstacles, "PrimeExplodePaint", 51, "primeExplode", true);
            // The butterfly paint starts out red.
            ButterflyBubblePaintable butterfly = Paintable<ButterflyBubblePaintable>(obstacles, "ButterflyPaint", 92, "butterfly", true);
            butterfly.color = BubbleColorMask.Red;
            Paintable<LannodexDuplicatorBubblePaintable>(obstacles, "DuplicatorPaint", 53, "duplicator", true);

            // Random-colour slots: one RandomBubblePaintable per ColorRandomizer, siblings under one parent.
            GameObject randoms = Make.Object("RandomsPanel", canvas.transform, typeof(RectTransform));
            GameObject randomSlots = Make.Object("RandomSlots", randoms.transform);
            GameObject complements = Make.Object("RandomComplements", randoms.transform);
            // Fifteen slots, i running from 1 to 15, each with a once and an each complement, so
            // 45 paintables split between two parents; for example, slot 3 gives Random3,
            // Random3ComplementOnce and Random3ComplementEach.
            for (int i = 1; i <= 15; i++)
            {
                RandomBubblePaintable random = Paintable<RandomBubblePaintable>(randomSlots, "Random" + i, BubbleTypes.Regular, "random", false);
                // The label goes under randomMethodButton when that is set, and on the paintable's
                // own object otherwise.
                random.randomMethodButtonText = Make.Object("Text", random.randomMethodButton != null ? random.randomMethodButton.transform : random.transform, typeof(Text)).GetComponent<Text>();
                random.randomComplementOnce = Paintable<RandomComplementBubblePaintable>(complements, "Random" + i + "ComplementOnce", BubbleTypes.Regular, "randomComplementOnce", false);
                random.randomComplementOnce.randomComplementMethod = RandomComplementMethod.Once;
                random.randomComplementEach = Paintable<RandomComplementBubblePaintable>(complements, "Random" + i + "ComplementEach", BubbleTypes.Regular, "randomComplementEach", false);
                random.randomComplementEach.randomComplementMethod = RandomComplementMethod.Each;
            }

            GameObject tuning = Make.Object("TuningPanel", canvas.transform, typeof(RectTransform));
            GameObject npcPanel = Make.Object("NpcBubblesPanel", canvas.transform, typeof(RectTransform));
            GameObject npcGrid = Make.Object("NpcPaintables", npcPanel.transform, typeof(GridLayoutGroup));
            // The generator fills the NPC grid using the NpcBubblePaintable prefab registered in
            // Register and the NPC database loaded from Resources.
            NpcBubblePaintableGenerator generator = Make.Object("NpcBubblePaintableGenerator", npcPanel.transform).AddComponent<NpcBubblePaintableGenerator>();
            Make.Set(generator, "m_paintableGrid", npcGrid.GetComponent<GridLayoutGroup>());
            Make.Set(generator, "m_npcPaintablePrefab", Resources.Load<NpcBubblePaintable>("LevelEditor/NpcBubblePaintable"));
            Make.Set(generator, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
            GameObject bossPanel = Make.Object("BossOptionsPanel", canvas.transform, typeof(RectTransform));
            GameObject collectables = Make.Object("CollectablesPanel", canvas.transform, typeof(RectTransform));

            InkSlots inkSlots = Make.Object("InkSlots", canvas.transform).AddComponent<InkSlots>();

            // Three starting-bubble buttons, each with seven icons keyed by colour (None for the
            // random icon, plus the six colours), all hidden at first.
            StartingBubbleButton[] starting = new StartingBubbleButton[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject button = Make.Object("StartingBubble" + (i + 1), tuning.transform, typeof(Image));
                var icons = new Dictionary<BubbleColorMask, GameObject>();
                icons[BubbleColorMask.None] = Make.Object("RandomIcon", button.transform, typeof(Image));
                foreach (BubbleColorMask color in Colors)
                    icons[color] = Make.Object(color + "Icon", button.transform, typeof(Image));
                foreach (GameObject icon in icons.Values)
                    icon.SetActive(false);
                starting[i] = button.AddComponent<StartingBubbleButton>();
                starting[i].icons = icons;
                starting[i].colorName = Make.Object("ColorName", button.transform, typeof(Text)).GetComponent<Text>();
            }
            BubbleCounter counter = Make.Object("BubbleCounter", tuning.transform).AddComponent<BubbleCounter>();

            Dropdown gameMode = Make.Object("GameModeDropdown", tuning.transform).AddComponent<Dropdown>();
            gameMode.captionText = Make.Object("Caption", gameMode.transform, typeof(Text)).GetComponent<Text>();
            // Four game modes in this order, with PopBubbles at index 0.
            gameMode.AddOptions(new List<string> { "PopBubbles", "RescueMivilin", "BossOnly", "BossWithNpc" });

            GameObject superTuningObject = Make.Object("SuperTuning", tuning.transform);
            Dropdown superDropdown = Make.Object("SuperDropdown", superTuningObject.transform).AddComponent<Dropdown>();
            superDropdown.captionText = Make.Object("Caption", superDropdown.transform, typeof(Text)).GetComponent<Text>();
            // Five super options with None first; the quantity field sits beside the dropdown
            // under the SuperTuning object.
            superDropdown.AddOptions(new List<string> { "None", "Bomb", "Bounce", "North", "V Split" });
            InputField quantity = Make.Object("SuperQuantity", superTuningObject.transform).AddComponent<InputField>();
            SuperTurningLevelEditor superTuning = superTuningObject.AddComponent<SuperTurningLevelEditor>();
            Make.Set(superTuning, "m_superDropdown", superDropdown);
            Make.Set(superTuning, "quantityInput", quantity);

            GameObject superColorObject = Make.Object("SuperColorPicker", tuning.transform, typeof(Image));
            SuperColorPicker superColor = superColorObject.AddComponent<SuperColorPicker>();
            foreach (BubbleColorMask color in Colors)
                Make.Set(superColor, "m_" + color.ToString().ToLower() + "BubbleObject", Make.Object(color + "Bubble", superColorObject.transform, typeof(Image)));
            Button superColorButton = Make.Object("NextSuperColorButton", superColorObject.transform).AddComponent<Button>();
            // Clicking the button cycles the picker to its next colour.
            superColorButton.onClick.AddListener(superColor.NextColor);

            SegmentSeparator separator = Make.Object("SegmentSeparator", boardPlacement.transform).AddComponent<SegmentSeparator>();
            // The separator hangs under boardPlacement, so it moves along with the board's offset.
            Make.Set(separator, "m_linePrefab", Resources.Load<GameObject>("LevelEditor/SegmentLine"));

            // The view side: undo/redo keys, the right tools panel, the board input and the selection box.
            LevelEditorView view = Make.Object("LevelEditorView", canvas.transform).AddComponent<LevelEditorView>();
            RightToolsPanelView rightTools = Make.Object("RightToolsPanel", canvas.transform).AddComponent<RightToolsPanelView>();
            LevelEditorBoardView boardView = Make.Object("BoardView", root.transform).AddComponent<LevelEditorBoardView>();
            GameObject selectionBox = Make.Object("SelectionBox", root.transform);
            Make.Object("Line", selectionBox.transform, typeof(LineRenderer));
            SelectionBoxView selectionView = selectionBox.AddComponent<SelectionBoxView>();
            // The selection box gets a LineRenderer child plus the ghost board and will-erase
            // prefabs registered in Register.
            Make.Set(selectionView, "mGhostBoardPrefab", Resources.Load<Board>("LevelEditor/GhostBoard"));
            Make.Set(selectionView, "m_willEraseIndicatorPrefab", Resources.Load<GameObject>("LevelEditor/WillEraseIndicator"));
            Make.Set(boardView, "m_selectionBoxView", selectionView);
            Make.Set(view, "m_rightToolsPanelView", rightTools);
            Make.Set(view, "m_boardView", boardView);

            // Added while the root is still inactive, so its fields are all filled in before the
            // root is switched on.
            LannodexLevelEditor editor = root.AddComponent<LannodexLevelEditor>();
            root.AddComponent<SetMaxiumDebugLevel>();
            editor.m_bubbleDatabase = bubbles;
            editor.iconDatabase = IconDatabase();
            editor.gameplaySceneName = GameplayScene.SceneName;
            Make.Set(editor, "boardPrefab", Resources.Load<Board>("LevelEditor/Board"));
            Make.Set(editor, "boardPlacement", boardPlacement.transform);
            Make.Set(editor, "boardGridDrawerPrefab", Resources.Load<BoardGridDrawer>("LevelEditor/BoardGridDrawer"));
            // Eleven buttons, each created on its own object named after the editor field it is
            // set into.
            foreach (string button in new[] { "saveButton", "saveAsButton", "loadButton", "newButton", "clearButton", "topButton", "bottomButton", "randomizeButton", "redrawButton", "trimButton", "playButton" })
                Make.Set(editor, button, Make.Object(button, canvas.transform).AddComponent<Button>());
            editor.inkSlots = inkSlots;
            // The editor and the ink slots each hold a reference to the other.
            inkSlots.levelEditor = editor;
            editor.versionLabel = Make.Object("VersionLabel", canvas.transform, typeof(Text)).GetComponent<Text>();
            editor.levelName = Make.Object("LevelName", canvas.transform, typeof(Text)).GetComponent<Text>();
            // The field names are built from the colour strings, so "blue" becomes
            // blueWeightInputField; this list has its own order, separate from Colors.
            foreach (string color in new[] { "blue", "green", "red", "yellow", "purple", "teal" })
                Make.Set(editor, color + "WeightInputField", Make.Object(color + "Weight", tuning.transform).AddComponent<InputField>());
            editor.startingBubble1Button = starting[0];
            editor.startingBubble2Button = starting[1];
            editor.startingBubble3Button = starting[2];
            editor.bubbleCounterUI = counter;
            // Only the obstacles tab starts switched on; every other tab is created off.
            editor.obstaclesPanelTab = Tab("ObstaclesTab", canvas, true);
            editor.randomsPanelTab = Tab("RandomsTab", canvas, false);
            editor.tuningPanelTab = Tab("TuningTab", canvas, false);
            editor.obstaclesPanel = obstacles.GetComponent<RectTransform>();
            editor.randomsPanel = randoms.GetComponent<RectTransform>();
            editor.tuningPanel = tuning.GetComponent<RectTransform>();
            Make.Set(editor, "m_view", view);
            Make.Set(editor, "gameModeDropdown", gameMode);
            Make.Set(editor, "m_superTuning", superTuning);
            Make.Set(editor, "m_superColorPicker", superColor);
            Make.Set(editor, "m_npcBubblesTab", Tab("NpcBubblesTab", canvas, false));
            Make.Set(editor, "m_npcBubblesPanel", npcPanel.GetComponent<RectTransform>());
            Make.Set(editor, "m_npcPaintableGenerator", generator);
            Make.Set(editor, "m_bossOptionsTab", Tab("BossOptionsTab", canvas, false));
            Make.Set(editor, "m_bossOptionsPanel", bossPanel.GetComponent<RectTransform>());
            Make.Set(editor, "m_bossFreezeBallsRequired", Make.Object("FreezeBallsRequired", bossPanel.transform).AddComponent<InputField>());
            Make.Set(editor, "m_segmentSeparator", separator);
            Make.Set(editor, "m_collectablesTab", Tab("CollectablesTab", canvas, false));
            Make.Set(editor, "m_collectablesPanel", collectables.GetComponent<RectTransform>());

            // Boss counter attacks: the presenter sits beside the editor and shows six settings.
            CounterAttackPresenter presenter = root.AddComponent<CounterAttackPresenter>();
            // Six placeables, from m_counterAttackPlaceableZero to m_counterAttackPlaceableFive,
            // each a child of the boss options panel.
            string[] numbers = { "Zero", "One", "Two", "Three", "Four", "Five" };
            foreach (string number in numbers)
                Make.Set(presenter, "m_counterAttackPlaceable" + number, Make.Object("CounterAttack" + number, bossPanel.transform).AddComponent<CounterAttackPlaceable>());

            LevelEditorLocationPicker location = Make.Object("LocationPicker", tuning.transform).AddComponent<LevelEditorLocationPicker>();
            Make.Set(location, "m_locationDropdown", Make.Object("LocationDropdown", location.transform).AddComponent<Dropdown>());
            // The location picker keeps a reference back to the editor.
            Make.Set(location, "m_levelEditor", editor);

            // The editor's FSM: one state drawing with the ink slots under the mouse.
            PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
            // The FSM has one state, and that same state is set as the start state.
            fsm.AddState("Draw Bubbles", new LevelEditorDrawBubblesStateAction());
            fsm.SetStartState("Draw Bubbles");

            // Activating the root is the last step, once every field and child has been set.
            root.SetActive(true);
        }

        /// <summary>
        /// Creates an object named name under the panel with an Image, then adds T; the bubble type
        /// is applied only when T is a BubblePaintable, while the icon key and click-only flag are
        /// set on every paintable.
        /// </summary>
        static T Paintable<T>(GameObject panel, string name, int bubbleType, string iconKey, bool clickOnly) where T : BasePaintable
        {
            T paintable = Make.Object(name, panel.transform, typeof(Image)).AddComponent<T>();
            if (paintable is BubblePaintable bubble)
                bubble.bubbleType = bubbleType;
            Make.Set(paintable, "m_iconKey", iconKey);
            Make.Set(paintable, "m_clickOnly", clickOnly);
            return paintable;
        }

        /// <summary>
        /// Creates a Toggle under the canvas and sets its starting on/off state.
        /// </summary>
        static Toggle Tab(string name, GameObject canvas, bool isOn)
        {
            Toggle tab = Make.Object(name, canvas.transform).AddComponent<Toggle>();
            tab.isOn = isOn;
            return tab;
        }

        // The icons the ink slots show: a placeholder sprite for each paintable's key.
        static LevelEditorIconDatabase IconDatabase()
        {
            // Loads the icon database asset and replaces each entry's icon with the sprite at
            // LevelEditor/Icons/<id>; writing through the array index changes the array's own
            // elements, even when IconData is a struct.
            LevelEditorIconDatabase icons = Resources.Load<LevelEditorIconDatabase>("LevelEditor/LevelEditorIconDatabase");
            var entries = (IconData[])Make.Get(icons, "m_icons");
            for (int i = 0; i < entries.Length; i++)
                entries[i].icon = Resources.Load<Sprite>("LevelEditor/Icons/" + entries[i].id);
            return icons;
        }
    }
}
