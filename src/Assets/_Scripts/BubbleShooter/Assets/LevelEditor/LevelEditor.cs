/*
 * A level editor scene controller for the bubble shooter: it builds a board and grid drawer, wires
 * the UI (buttons, color weight fields, starting bubble buttons, bubble counter, panel tabs) to
 * one shared level data object, and saves or loads that data through LevelLoader. Awake caches the
 * paintables, creates the level data and board, then binds all UI and data events; Start applies
 * default settings and reloads the level remembered in PlayerPrefs. UI edits write into the level
 * data, and the level data's change events write back into the UI, so each value is shown in one
 * place and stored in one place. Subclasses supply the concrete level data through
 * InitializeLevelData and may override loading, testing, randomizing and binding.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using QuameVio.Lannodex.Bubbles;
    public abstract class LevelEditor : MonoBehaviour, ILevelEditor
    {

        /// <summary>
        /// Lets Unity read a value serialized under the field name "bubbleDatabase" into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("bubbleDatabase")]
        public BubbleDatabase m_bubbleDatabase;

        public IBubbleDatabase bubbleDatabase
        {
            get { return m_bubbleDatabase; }
        }

        public LevelEditorIconDatabase iconDatabase;

        [SerializeField]
        private Board boardPrefab;
        [SerializeField]
        private Transform boardPlacement;
        [SerializeField]
        private BoardGridDrawer boardGridDrawerPrefab;
        [SerializeField]
        protected Camera m_backgroundCamera;

        public Button saveButton;
        public Button saveAsButton;
        public Button loadButton;
        public Button newButton;
        public Button clearButton;
        public Button topButton;
        public Button bottomButton;
        public Button randomizeButton;
        public Button redrawButton;
        public Button trimButton;
        public Button playButton;
        public InkSlots inkSlots;
        public Text versionLabel;
        public Text levelName;
        public InputField blueWeightInputField;
        public InputField greenWeightInputField;
        public InputField redWeightInputField;
        public InputField yellowWeightInputField;
        public InputField purpleWeightInputField;
        public InputField tealWeightInputField;

        public StartingBubbleButton startingBubble1Button;
        public StartingBubbleButton startingBubble2Button;
        public StartingBubbleButton startingBubble3Button;
        public BubbleCounter bubbleCounterUI;

        /// <summary>
        /// Raised only by the path-based Load when a level found under the data path loads; it
        /// carries the loaded data, not the editor's own copy.
        /// </summary>
        public event Action<ILevelData> LoadEvent;
        /// <summary>
        /// Raised at the end of every save through Save(string), after the level name label is
        /// updated.
        /// </summary>
        public event Action SaveEvent;

        public string gameplaySceneName = "Gameplay";

        public Toggle obstaclesPanelTab;
        public Toggle randomsPanelTab;
        public Toggle tuningPanelTab;
        public RectTransform obstaclesPanel;
        public RectTransform randomsPanel;
        public RectTransform tuningPanel;

        /// <summary>
        /// Maps each single color to the same ColorWeightPair object held in
        /// levelData.colorWeights, so setting a weight through this map changes the level data
        /// directly. Awake and Load(ILevelData) rebuild it with Dictionary.Add, which throws if two
        /// pairs share a color.
        /// </summary>
        private Dictionary<BubbleColorMask, ColorWeightPair> colorWeightPair;

        /// <summary>
        /// The one level data instance for the editor's lifetime. Load copies values into it rather
        /// than replacing it, so the event handlers attached in Bind stay attached.
        /// </summary>
        private ILevelData levelData;

        private IPaintable m_activePaint1, m_activePaint2;

        public event Action<IPaintable> ActivePaint1Changed;
        public event Action<IPaintable> ActivePaint2Changed;

        public string fileNameWithoutExt
        {
            get { return m_fileNameWithoutExt; }
            // Setting the name also derives levelIndex from the text after the first underscore,
            // as a one-based number. "Level_3" gives 3, so levelIndex is 2; a name with no
            // underscore, including the empty string, keeps the default 1 and gives 0; an
            // unparsable part such as "Level_x" makes TryParse write 0, giving -1.
            protected set
            {
                m_fileNameWithoutExt = value;
                var parts = m_fileNameWithoutExt.Split('_');
                var index = 1;
                if (parts.Length >= 2)
                    int.TryParse(parts[1], out index);
                this.levelIndex = index - 1;
            }
        }
        protected string m_fileNameWithoutExt;

        public int levelIndex { get; private set; }

        public IBoard board { get; private set; }

        public BoardGridDrawer boardGridDrawer { get; set; }

        /// <summary>
        /// Both paint slots raise their changed event only when the new value differs from the
        /// current one, so reselecting the same paintable does nothing.
        /// </summary>
        public IPaintable activePaint1
        {
            get { return m_activePaint1; }
            set
            {
                if (m_activePaint1 == value)
                    return;
                m_activePaint1 = value;
                if (null != ActivePaint1Changed)
                    ActivePaint1Changed(m_activePaint1);
            }
        }
        public IPaintable activePaint2
        {
            get { return m_activePaint2; }
            set
            {
                var oldPaint = m_activePaint2;
                m_activePaint2 = value;
                if (oldPaint != m_activePaint2 && null != ActivePaint2Changed)
                    ActivePaint2Changed(m_activePaint2);
            }
        }

        private BasePaintable[] m_paintables;
        /// <summary>
        /// Lazily filled on first access if Awake has not cached it yet.
        /// </summary>
        public BasePaintable[] paintables
        {
            get
            {
                if (null == m_paintables)
                    CachePaintables();
                return m_paintables;
            }
        }

        private RandomBubblePaintable[] m_randomPaintables;
        /// <summary>
        /// Lazily filled on first access; the order matches the sibling order under the shared
        /// parent, which Awake relies on to pair each entry with a color randomizer of the same
        /// index.
        /// </summary>
        public RandomBubblePaintable[] randomPaintables
        {
            get
            {
                if (null == m_randomPaintables)
                    CacheRandomPaintables();
                return m_randomPaintables;
            }
        }

        /// <summary>
        /// Finds the first GameObject carrying a RandomBubblePaintable, then collects every
        /// RandomBubblePaintable among the direct children of that object's parent, in child order.
        /// Only that one sibling group is gathered.
        /// </summary>
        private void CacheRandomPaintables()
        {
            var objects = GameObject.FindObjectsOfType<GameObject>();
            var paints = new List<RandomBubblePaintable>();
            RandomBubblePaintable first = null;
            foreach (var go in objects)
            {
                var paint = go.GetComponent<RandomBubblePaintable>();
                if (null != paint)
                {
                    first = paint;
                    break;
                }
            }
            if (!first)
                Debug.LogError("Can't find RandomBubblePaintable");
            foreach (Transform siblingTransform in first.transform.parent)
            {
                var paint = siblingTransform.GetComponent<RandomBubblePaintable>();
                if (null != paint)
                    paints.Add(paint);
            }
            m_randomPaintables = paints.ToArray();
        }

        /// <summary>
        /// Collects the BasePaintable of every GameObject that FindObjectsOfType returns, which in
        /// Unity means active objects only; GetComponent takes just the first BasePaintable on each
        /// object.
        /// </summary>
        private void CachePaintables()
        {
            var objects = GameObject.FindObjectsOfType<GameObject>();
            var paints = new List<BasePaintable>();
            foreach (var go in objects)
            {
                var paint = go.GetComponent<BasePaintable>();
                if (null != paint)
                    paints.Add(paint);
            }
            m_paintables = paints.ToArray();
        }

        /// <summary>
        /// Reads the PlayerPrefs value again whenever the cached string is null or empty; the
        /// setter writes through to PlayerPrefs at once, so the value survives between sessions.
        /// </summary>
        protected string lastLoadedLevel
        {
            get
            {
                if (string.IsNullOrEmpty(m_lastLoadedLevel))
                    m_lastLoadedLevel = PlayerPrefs.GetString("lastLoadedLevelKey", null);
                return m_lastLoadedLevel;
            }
            set
            {
                m_lastLoadedLevel = value;
                PlayerPrefs.SetString("lastLoadedLevelKey", m_lastLoadedLevel);
            }
        }

        private string m_lastLoadedLevel;

        /// <summary>
        /// Writes the current board and settings to Application.dataPath plus the loader's data
        /// path plus fileName, deleting any existing file there first. The row count spans the
        /// first to the last occupied row inclusive: rows 2 through 7 give 7 - 2 + 1 = 6. Setting
        /// fileNameWithoutExt here also refreshes levelIndex before the file is written, and
        /// RaiseSaveEvent updates the name label.
        /// </summary>
        protected bool Save(string fileName)
        {
            var fullpath = Application.dataPath + LevelLoader.Instance.DataPath + fileName;
            if (File.Exists(fullpath))
                File.Delete(fullpath);
            levelData.rowCount = this.board.lastOccupiedRow - this.board.firstOccupiedRow + 1;
            levelData.bubbles = this.board.CreateMemento().Bubbles;
            // Built from the map values, whose objects are the ones held in
            // levelData.colorWeights.
            levelData.colorWeights = colorWeightPair.Values.ToArray();
            this.fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            SaveLevelDataToFile(fileName);
            this.lastLoadedLevel = this.fileNameWithoutExt;
            RaiseSaveEvent();
            return true;
        }

        /// <summary>
        /// Hands the editor's own level data object to the loader, which performs the actual write.
        /// </summary>
        private void SaveLevelDataToFile(string filename)
        {
            var levelDataToSave = GetLevelData();
            LevelLoader.Instance.Save(filename, levelDataToSave);
        }

        /// <summary>
        /// Joins the Resources-relative folder and the bare file name into one path for the loader;
        /// returns null when the loader reports failure.
        /// </summary>
        protected virtual ILevelData LoadLevelDataFromFile(string fileNameWithoutExt, string resourcesLoadPath)
        {
            var path = resourcesLoadPath + fileNameWithoutExt;
            ILevelData levelDataLoaded;
            bool success = LevelLoader.Instance.TryLoadFromResourcesPath(path, out levelDataLoaded);
            if (success)
            {
                return levelDataLoaded;
            }

            return null;
        }

        /// <summary>
        /// Accepts a path that must contain "Resources/"; otherwise it logs and returns without
        /// changing anything. The folder is the text between "Resources/" and the first occurrence
        /// of the file name: "Assets/Resources/Levels/Level_3.json" gives the folder "Levels/" and
        /// the name "Level_3".
        /// </summary>
        public void Load(string filePath)
        {
            LogIt.Log("Attempting to load " + filePath);
            // A path outside the loader's data path is treated as an import and goes through the
            // first branch below.
            bool promptUser = !filePath.Contains(LevelLoader.Instance.DataPath);
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);

            var resourcesIndex = filePath.IndexOf("Resources/");
            if (resourcesIndex < 0)
            {
                Debug.LogWarning("Existing because resourcesIndex is less than zero. resourcesIndex: " + resourcesIndex);
                // Not in Resources
                return;
            }

            var start = resourcesIndex + "Resources/".Length;
            var index = filePath.IndexOf(fileNameWithoutExt);
            var folder = filePath.Substring(start, index - start);
            var levelDataToLoad = LoadLevelDataFromFile(fileNameWithoutExt, folder);
            if (levelDataToLoad == null)
            {
                Debug.LogWarning("LevelEditor got a null " + levelDataToLoad);
                return;
            }

            // An imported level starts from a fresh editor state and loads its content, but keeps
            // the empty file name from New and raises no LoadEvent. A later Save therefore goes
            // through SaveAs instead of writing over the source file.
            if (promptUser)
            {
                this.New();
                Load(levelDataToLoad);
            }
            else if (Load(levelDataToLoad))
            {
                this.fileNameWithoutExt = fileNameWithoutExt;
                this.lastLoadedLevel = fileNameWithoutExt;
                this.levelName.text = fileNameWithoutExt;

                Debug.Log("Successfully loaded level " + fileNameWithoutExt + " Announcing.");
                if (LoadEvent != null)
                    LoadEvent(levelDataToLoad);
            }
            else
            {
                Debug.LogError("Failed to load levelData " + levelDataToLoad.GetType());
            }
        }

        /// <summary>
        /// Copies the loaded values into the existing levelData field by field and index by index,
        /// so any extra entries on either side are ignored, then rebuilds the board from the loaded
        /// bubbles. The input field lookups at the end need all six colors in colorWeightPair,
        /// which the validation above supplies.
        /// </summary>
        protected virtual bool Load(ILevelData levelDataToLoad)
        {
            if (levelDataToLoad == null)
            {
                Debug.LogWarning("Cannot read level data.");
                return false;
            }

            this.levelData.bubbleCount = levelDataToLoad.bubbleCount;

            if (levelDataToLoad.startingBubbles != null)
            {
                for (int i = 0; i < levelData.startingBubbles.Count && i < levelDataToLoad.startingBubbles.Count; i++)
                {
                    this.levelData.startingBubbles[i] = levelDataToLoad.startingBubbles[i];
                }
            }

            // Both sides are normalized first, so the index-by-index copy below pairs arrays of
            // the same length that both hold the six colors.
            ValidateAllColorsAreInColorWeights(levelData);
            ValidateAllColorsAreInColorWeights(levelDataToLoad);
            if (levelDataToLoad.colorWeights != null)
            {
                for (int i = 0; i < levelData.colorWeights.Length && i < levelDataToLoad.colorWeights.Length; i++)
                {
                    // The color is copied as well as the weight, so each pair object takes the
                    // color at its index in the loaded data; the map is then rebuilt so its keys
                    // follow the copied colors.
                    levelData.colorWeights[i].color = levelDataToLoad.colorWeights[i].color;
                    levelData.colorWeights[i].weight = levelDataToLoad.colorWeights[i].weight;
                }
                this.colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();
                foreach (var colorWeight in levelData.colorWeights)
                    this.colorWeightPair.Add(colorWeight.color, colorWeight);
            }

            // Keyed by randomType with Dictionary.Add, so two loaded randomizers of the same type
            // throw here.
            Dictionary<RandomType, ColorRandomizer> colorRandomizers = new Dictionary<RandomType, ColorRandomizer>();
            if (levelDataToLoad.colorRandomizers != null)
            {
                for (int i = 0; i < levelData.colorRandomizers.Length && i < levelDataToLoad.colorRandomizers.Length; i++)
                {
                    levelData.colorRandomizers[i].randomType = levelDataToLoad.colorRandomizers[i].randomType;
                    levelData.colorRandomizers[i].randomMethod = levelDataToLoad.colorRandomizers[i].randomMethod;
                    levelData.colorRandomizers[i].blueRandomWeight = levelDataToLoad.colorRandomizers[i].blueRandomWeight;
                    levelData.colorRandomizers[i].redRandomWeight = levelDataToLoad.colorRandomizers[i].redRandomWeight;
                    levelData.colorRandomizers[i].greenRandomWeight = levelDataToLoad.colorRandomizers[i].greenRandomWeight;
                    levelData.colorRandomizers[i].yellowRandomWeight = levelDataToLoad.colorRandomizers[i].yellowRandomWeight;
                    levelData.colorRandomizers[i].purpleRandomWeight = levelDataToLoad.colorRandomizers[i].purpleRandomWeight;
                    levelData.colorRandomizers[i].tealRandomWeight = levelDataToLoad.colorRandomizers[i].tealRandomWeight;
                    colorRandomizers.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
                }
            }

            Debug.Log("Clearing existing board.");
            // The old bubbles are removed before the memento is applied, so the loaded layout does
            // not merge with what was on screen.
            this.board.ClearAndDestroyBubbles();

            var memento = new BoardMemento();
            memento.Bubbles = levelDataToLoad.bubbles;
            memento.ColorRandomizers = colorRandomizers;
            this.board.LoadMemento(memento, bubbleDatabase);

            this.blueWeightInputField.text = this.colorWeightPair[BubbleColorMask.Blue].weight.ToString();
            this.greenWeightInputField.text = this.colorWeightPair[BubbleColorMask.Green].weight.ToString();
            this.redWeightInputField.text = this.colorWeightPair[BubbleColorMask.Red].weight.ToString();
            this.yellowWeightInputField.text = this.colorWeightPair[BubbleColorMask.Yellow].weight.ToString();
            this.purpleWeightInputField.text = this.colorWeightPair[BubbleColorMask.Purple].weight.ToString();
            this.tealWeightInputField.text = this.colorWeightPair[BubbleColorMask.Teal].weight.ToString();

            // Clears the undo history so undo cannot step back past the load.
            this.UndoTimeLord.Reset();

            return true;
        }

        /// <summary>
        /// Restores the values a new level starts with: every color weight 1, all three starting
        /// bubbles None, each randomizer set to Random with blue, red, green and yellow at 1 and
        /// purple and teal at 0, and a bubble count of 30. It writes into the existing objects, so
        /// the handlers attached in Bind stay on them.
        /// </summary>
        protected void SetDefaultLevelSettings()
        {
            // Set weights to 1
            this.ValidateAllColorsAreInColorWeights(this.levelData);
            foreach (var cw in this.levelData.colorWeights)
                cw.weight = 1f;

            //starting bubbles
            for (int i = 0; i < 3; i++)
                this.levelData.startingBubbles[i] = BubbleColorMask.None;

            // color randomizers
            for (int cr = 0; cr < this.levelData.colorRandomizers.Length; cr++)
            {
                this.levelData.colorRandomizers[cr].randomMethod = RandomMethod.Random;
                this.levelData.colorRandomizers[cr].blueRandomWeight = 1f;
                this.levelData.colorRandomizers[cr].redRandomWeight = 1f;
                this.levelData.colorRandomizers[cr].greenRandomWeight = 1f;
                this.levelData.colorRandomizers[cr].yellowRandomWeight = 1f;
                this.levelData.colorRandomizers[cr].purpleRandomWeight = 0f;
                this.levelData.colorRandomizers[cr].tealRandomWeight = 0f;
            }

            // Bubble Count
            this.levelData.bubbleCount = 30;
        }

        /// <summary>
        /// Rebuilds lData.colorWeights so it holds exactly the six single colors once each. For a
        /// repeated color the last weight wins and an error is logged; a missing color gets weight
        /// 0; any key that is not a single color is dropped. Where a pair object for a color
        /// already exists, the last one in the old array is reused, so subscribers on that object
        /// keep their handlers; only missing colors get new objects.
        /// </summary>
        private void ValidateAllColorsAreInColorWeights(ILevelData lData)
        {
            if (lData == null || lData.colorWeights == null)
            {
                LogIt.Error(this, "null colorWeights");
                return;
            }

            // Color to weight; the dictionary removes duplicates, and the last entry read
            // overwrites earlier ones.
            Dictionary<BubbleColorMask, float> colorAndWeights = new Dictionary<BubbleColorMask, float>();
            foreach (var colorWeight in lData.colorWeights)
            {
                if (colorAndWeights.ContainsKey(colorWeight.color))
                {

                    string errorMsg = string.Format("Double colorweight for color {0}. Ignoring value {1} and using {2} instead.",
                        colorWeight.color, colorAndWeights[colorWeight.color], colorWeight.weight);
                    LogIt.Error(this, errorMsg);
                }
                colorAndWeights[colorWeight.color] = colorWeight.weight;
            }

            if (!colorAndWeights.ContainsKey(BubbleColorMask.Blue))
            {
                LogIt.Error(this, "How did we miss blue?");
                colorAndWeights[BubbleColorMask.Blue] = 0f;
            }
            if (!colorAndWeights.ContainsKey(BubbleColorMask.Green))
            {
                LogIt.Error(this, "How did we miss green?");
                colorAndWeights[BubbleColorMask.Green] = 0f;
            }
            if (!colorAndWeights.ContainsKey(BubbleColorMask.Purple))
            {
                LogIt.Error(this, "How did we miss purple?");
                colorAndWeights[BubbleColorMask.Purple] = 0f;
            }
            if (!colorAndWeights.ContainsKey(BubbleColorMask.Red))
            {
                LogIt.Error(this, "How did we miss red?");
                colorAndWeights[BubbleColorMask.Red] = 0f;
            }
            if (!colorAndWeights.ContainsKey(BubbleColorMask.Teal))
            {
                LogIt.Error(this, "How did we miss teal?");
                colorAndWeights[BubbleColorMask.Teal] = 0f;
            }
            if (!colorAndWeights.ContainsKey(BubbleColorMask.Yellow))
            {
                LogIt.Error(this, "How did we miss yellow?");
                colorAndWeights[BubbleColorMask.Yellow] = 0f;
            }

            // Keys are gathered first and removed after the loop, because a dictionary cannot be
            // changed while it is being enumerated.
            HashSet<BubbleColorMask> keysToClean = new HashSet<BubbleColorMask>();
            foreach (BubbleColorMask color in colorAndWeights.Keys)
            {
                if (!color.IsSingleColor())
                {
                    LogIt.Error(this, "Somehow colorsAndWeights had key " + color + ". Removing it.");
                    keysToClean.Add(color);
                }
            }
            foreach (var key in keysToClean)
                colorAndWeights.Remove(key);

            // Logged only: the array below is still sized to whatever count remains.
            if (colorAndWeights.Count != 6)
            {
                LogIt.Error(this, "We only support 6 colors. Something is wrong.");
            }
            ColorWeightPair[] newColorWeightPairs = new ColorWeightPair[colorAndWeights.Count];

            int index = 0;
            foreach (var nu in colorAndWeights)
            {
                // Reuses the last old pair with this color, matching the duplicate rule above,
                // where the last weight wins.
                var existing = Array.FindLast(lData.colorWeights, cw => cw.color == nu.Key);
                newColorWeightPairs[index++] = existing ?? new ColorWeightPair(nu.Key, nu.Value);
            }

            lData.colorWeights = newColorWeightPairs;
        }

        /// <summary>
        /// Stores the testing flag and the level file name as configuration for the gameplay scene,
        /// then starts that scene.
        /// </summary>
        protected virtual void TestLevel(string fileNameWithoutExt)
        {
            BaseGameInitializer.SetLevelConfiguration("isTesting", true);
            BaseGameInitializer.SetLevelConfiguration("levelFileName", fileNameWithoutExt);
            BaseGameInitializer.PlayLevel(gameplaySceneName, false);
        }

        /// <summary>
        /// Supplied by subclasses. It must return data whose colorWeights, colorRandomizers and
        /// startingBubbles are already filled in, since Awake and SetDefaultLevelSettings index
        /// into them straight away.
        /// </summary>
        protected abstract ILevelData InitializeLevelData();

        /// <summary>
        /// Order matters here: the paintables are cached before Bind subscribes to them, the board
        /// exists before the undo history and the grid drawer are given it, and the level data
        /// exists before the random paintables and Bind use it.
        /// </summary>
        public virtual void Awake()
        {
            this.CachePaintables();
            this.CacheRandomPaintables();
            this.levelData = InitializeLevelData();

            this.board = GameObject.Instantiate<Board>(this.boardPrefab);
            this.board.Transform.parent = this.boardPlacement;
            this.board.Transform.localPosition = Vector3.zero;
            this.board.Init();
            this.UndoTimeLord = new BoardTimeLord(this.board, this.bubbleDatabase);

            this.boardGridDrawer = GameObject.Instantiate<BoardGridDrawer>(this.boardGridDrawerPrefab);
            this.boardGridDrawer.transform.parent = this.boardPlacement;
            this.boardGridDrawer.transform.localPosition = Vector3.zero;
            this.boardGridDrawer.board = this.board;
            this.boardGridDrawer.Init();
            // Pairs randomizer i with the i-th sibling paintable; any extra entries on either side
            // are left unpaired.
            for (int i = 0; i < this.levelData.colorRandomizers.Length && i < this.randomPaintables.Length; i++)
            {
                this.randomPaintables[i].Init(this.levelData.colorRandomizers[i]);
            }

            this.versionLabel.text = this.levelData.version;
            this.Bind();

            // Built after Bind, from the same pair objects that Bind subscribed to.
            this.colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();
            foreach (var colorWeight in this.levelData.colorWeights)
                this.colorWeightPair.Add(colorWeight.color, colorWeight);
        }

        /// <summary>
        /// Runs after Awake's Bind, so any change events raised by the default settings and the
        /// reload reach the UI handlers.
        /// </summary>
        protected virtual void Start()
        {
            SetDefaultLevelSettings();
            // The remembered name is joined to the data path, so this reload takes the data-path
            // branch and becomes the current file again.
            if (!string.IsNullOrEmpty(this.lastLoadedLevel))
                this.Load(LevelLoader.Instance.DataPath + this.lastLoadedLevel);

            this.Bottom();

            // Toggle.onValueChanged fires only on a change, so each panel is synced once here to
            // its tab's starting state.
            this.OnObstacleTabValueChanged(this.obstaclesPanelTab.isOn);
            this.OnRandomsTabValueChanged(this.randomsPanelTab.isOn);
            this.OnTuningTabValueChanged(this.tuningPanelTab.isOn);
        }

        protected ILevelData GetLevelData()
        {
            return levelData;
        }

        /// <summary>
        /// Refreshes the level name label from the current file name before notifying listeners.
        /// </summary>
        private void RaiseSaveEvent()
        {
            this.levelName.text = fileNameWithoutExt;
            if (null != SaveEvent)
                SaveEvent();
        }

        /// <summary>
        /// Connects the UI to the level data in both directions: buttons call editor actions, input
        /// fields and starting bubble buttons write into the level data, and the level data's
        /// change events write back into the fields and buttons. Unbind removes exactly the same
        /// set of handlers.
        /// </summary>
        protected virtual void Bind()
        {
            this.saveButton.onClick.AddListener(this.OnSaveButtonClicked);
            saveAsButton.onClick.AddListener(this.OnSaveAsButtonClicked);
            loadButton.onClick.AddListener(this.OnLoadButtonClicked);
            this.newButton.onClick.AddListener(this.OnNewButtonClicked);
            this.clearButton.onClick.AddListener(this.OnClearButtonClicked);
            this.topButton.onClick.AddListener(this.OnTopButtonClicked);
            this.bottomButton.onClick.AddListener(this.OnBottomButtonClicked);
            this.randomizeButton.onClick.AddListener(this.OnRandomizeButtonClicked);
            this.redrawButton.onClick.AddListener(this.OnRedrawButtonClicked);
            this.trimButton.onClick.AddListener(this.OnTrimButtonClicked);
            this.playButton.onClick.AddListener(this.OnPlayButtonClicked);

            foreach (var paintable in paintables)
            {
                paintable.LeftClickEvent += OnBasePaintableLeftClick;
                paintable.RightClickEvent += OnBasePaintableRightClick;
            }

            this.blueWeightInputField.onEndEdit.AddListener(this.OnBlueWeightInputWeightEditEnd);
            this.greenWeightInputField.onEndEdit.AddListener(this.OnGreenWeightInputWeightEditEnd);
            this.redWeightInputField.onEndEdit.AddListener(this.OnRedWeightInputWeightEditEnd);
            this.yellowWeightInputField.onEndEdit.AddListener(this.OnYellowWeightInputWeightEditEnd);
            this.purpleWeightInputField.onEndEdit.AddListener(this.OnPurpleWeightInputWeightEditEnd);
            this.tealWeightInputField.onEndEdit.AddListener(this.OnTealWeightInputWeightEditEnd);

            this.startingBubble1Button.ColorChangedEvent += this.OnStartingBubble1ButtonChanged;
            this.startingBubble2Button.ColorChangedEvent += this.OnStartingBubble2ButtonChanged;
            this.startingBubble3Button.ColorChangedEvent += this.OnStartingBubble3ButtonChanged;
            this.bubbleCounterUI.ValueChanged += this.OnBubbleCounterGUIChanged;

            // Each weight pair is subscribed to the handler for its color at bind time. These
            // handlers stay tied to the pair objects, which validation and Load reuse rather than
            // replace.
            foreach (var weightPair in this.levelData.colorWeights)
            {
                if (weightPair.color == BubbleColorMask.Blue)
                    weightPair.WeightChangedEvent += OnBlueWeightChanged;
                if (weightPair.color == BubbleColorMask.Green)
                    weightPair.WeightChangedEvent += OnGreenWeightChanged;
                if (weightPair.color == BubbleColorMask.Red)
                    weightPair.WeightChangedEvent += OnRedWeightChanged;
                if (weightPair.color == BubbleColorMask.Yellow)
                    weightPair.WeightChangedEvent += OnYellowWeightChanged;
                if (weightPair.color == BubbleColorMask.Purple)
                    weightPair.WeightChangedEvent += OnPurpleWeightChanged;
                if (weightPair.color == BubbleColorMask.Teal)
                    weightPair.WeightChangedEvent += OnTealWeightChanged;
            }
            levelData.startingBubbles.Changed += this.OnStartingBubbleChanged;
            this.levelData.BubbleCountChangedEvent += this.OnBubbleCountChanged;

            this.obstaclesPanelTab.onValueChanged.AddListener(this.OnObstacleTabValueChanged);
            this.randomsPanelTab.onValueChanged.AddListener(this.OnRandomsTabValueChanged);
            this.tuningPanelTab.onValueChanged.AddListener(this.OnTuningTabValueChanged);
        }

        /// <summary>
        /// Mirrors Bind and runs from OnDestroy.
        /// </summary>
        protected virtual void Unbind()
        {
            this.saveButton.onClick.RemoveListener(this.OnSaveButtonClicked);
            saveAsButton.onClick.RemoveListener(this.OnSaveAsButtonClicked);
            loadButton.onClick.RemoveListener(this.OnLoadButtonClicked);
            this.newButton.onClick.RemoveListener(this.OnNewButtonClicked);
            this.clearButton.onClick.RemoveListener(this.OnClearButtonClicked);
            this.topButton.onClick.RemoveListener(this.OnTopButtonClicked);
            this.bottomButton.onClick.RemoveListener(this.OnBottomButtonClicked);
            this.randomizeButton.onClick.RemoveListener(this.OnRandomizeButtonClicked);
            this.redrawButton.onClick.RemoveListener(this.OnRedrawButtonClicked);
            this.trimButton.onClick.RemoveListener(this.OnTrimButtonClicked);
            this.playButton.onClick.RemoveListener(this.OnPlayButtonClicked);

            foreach (var paintable in paintables)
            {
                // Destroyed Unity objects compare equal to null, so paintables that are already
                // gone are skipped.
                if (null == paintable)
                    continue;
                paintable.LeftClickEvent -= OnBasePaintableLeftClick;
                paintable.RightClickEvent -= OnBasePaintableRightClick;
            }

            this.blueWeightInputField.onEndEdit.RemoveListener(this.OnBlueWeightInputWeightEditEnd);
            this.greenWeightInputField.onEndEdit.RemoveListener(this.OnGreenWeightInputWeightEditEnd);
            this.redWeightInputField.onEndEdit.RemoveListener(this.OnRedWeightInputWeightEditEnd);
            this.yellowWeightInputField.onEndEdit.RemoveListener(this.OnYellowWeightInputWeightEditEnd);
            this.purpleWeightInputField.onEndEdit.RemoveListener(this.OnPurpleWeightInputWeightEditEnd);
            this.tealWeightInputField.onEndEdit.RemoveListener(this.OnTealWeightInputWeightEditEnd);

            this.startingBubble1Button.ColorChangedEvent -= this.OnStartingBubble1ButtonChanged;
            this.startingBubble2Button.ColorChangedEvent -= this.OnStartingBubble2ButtonChanged;
            this.startingBubble3Button.ColorChangedEvent -= this.OnStartingBubble3ButtonChanged;
            this.bubbleCounterUI.ValueChanged -= this.OnBubbleCounterGUIChanged;

            foreach (var weightPair in this.levelData.colorWeights)
            {
                if (weightPair.color == BubbleColorMask.Blue)
                    weightPair.WeightChangedEvent -= OnBlueWeightChanged;
                if (weightPair.color == BubbleColorMask.Green)
                    weightPair.WeightChangedEvent -= OnGreenWeightChanged;
                if (weightPair.color == BubbleColorMask.Red)
                    weightPair.WeightChangedEvent -= OnRedWeightChanged;
                if (weightPair.color == BubbleColorMask.Yellow)
                    weightPair.WeightChangedEvent -= OnYellowWeightChanged;
                if (weightPair.color == BubbleColorMask.Purple)
                    weightPair.WeightChangedEvent -= OnPurpleWeightChanged;
                if (weightPair.color == BubbleColorMask.Teal)
                    weightPair.WeightChangedEvent -= OnTealWeightChanged;

            }
            levelData.startingBubbles.Changed -= this.OnStartingBubbleChanged;
            this.levelData.BubbleCountChangedEvent -= this.OnBubbleCountChanged;

            this.obstaclesPanelTab.onValueChanged.RemoveListener(this.OnObstacleTabValueChanged);
            this.randomsPanelTab.onValueChanged.RemoveListener(this.OnRandomsTabValueChanged);
            this.tuningPanelTab.onValueChanged.RemoveListener(this.OnTuningTabValueChanged);
        }

        // NOTE: remember that these paintable events can fire before Bind has been called.
        // If you add logic, you may want to place Bind earlier in Awake and place
        // Unbind appropriately.
        private void OnBasePaintableLeftClick(BasePaintable paintable)
        {
            // Left click picks the first paint slot; right click picks the second.
            Debug.Log("Setting activePaint1 to " + paintable.GetType());
            this.activePaint1 = paintable;
        }

        private void OnBasePaintableRightClick(BasePaintable paintable)
        {
            this.activePaint2 = paintable;
        }

        protected virtual void OnDestroy()
        {
            this.Unbind();
        }

        /// <summary>
        /// Always returns false. With no file name, Save returns this result and writes nothing.
        /// </summary>
        public bool SaveAs()
        {
            return false;
        }

        /// <summary>
        /// Trims empty rows and scrolls to the bottom before writing, so the saved row count spans
        /// only occupied rows.
        /// </summary>
        public bool Save()
        {
            this.Trim();
            this.Bottom();

            if (string.IsNullOrEmpty(this.fileNameWithoutExt))
                return this.SaveAs();

            return this.Save(this.fileNameWithoutExt + LevelLoader.Instance.FileExtension);
        }

        /// <summary>
        /// Moves the bubble container so its y position equals the board's maxY, leaving x and z as
        /// they are.
        /// </summary>
        public void Top()
        {
            var pos = this.board.bubbleContainer.position;
            pos.y = this.board.maxY;
            this.board.bubbleContainer.position = pos;
        }

        /// <summary>
        /// Shifts the bubble container up by the amount the board reports for these arguments; it
        /// adds to the current position rather than setting it outright.
        /// </summary>
        public void Bottom()
        {
            this.board.bubbleContainer.position += Vector3.up * this.board.GetScrollAmount(10, false);
        }

        /// <summary>
        /// Removes empty rows above the first occupied row and below the last one. Leading rows are
        /// removed only in even counts, so every remaining row keeps the parity of its index. For
        /// example, a first occupied row of 5 becomes 4, and rows 0 to 3 are removed. Boards with
        /// one row or fewer are left as they are.
        /// </summary>
        public void Trim()
        {
            if (this.board.rowCount <= 1)
                return;
            var l = this.board.firstOccupiedRow;
            if (l >= 2)
            {
                if (l % 2 != 0)
                    --l;

                this.board.RemoveRows(0, l);
            }
            // Read again after the leading removal, so it uses the board's updated row numbers:
            // with 12 rows and the last occupied row at 8, it removes 3 rows starting at row 9.
            l = this.board.rowCount - 1 - this.board.lastOccupiedRow;
            this.board.RemoveRows(this.board.lastOccupiedRow + 1, l);
        }

        /// <summary>
        /// Normalizes every cell that is IRandomizable or a DoubleColorBubble; a bubble that is
        /// both gets normalized twice, once through each check.
        /// </summary>
        public virtual void Redraw()
        {
            var cells = this.board.cells;
            foreach (var bubble in cells)
            {
                if (bubble is IRandomizable)
                    ((IRandomizable)bubble).Normalize();
                if (bubble is DoubleColorBubble)
                    ((DoubleColorBubble)bubble).Normalize();
            }
        }

        /// <summary>
        /// The active random bubble on each randomizer is reset before any cell is randomized, so
        /// randomizing starts from a clean randomizer state.
        /// </summary>
        public virtual void Randomize()
        {
            // Reset any active random bubbles within the levelData
            foreach (var cr in this.levelData.colorRandomizers)
                cr.ResetActiveRandomBubble();

            // Actually randomize the bubbles
            var cells = this.board.cells;
            foreach (var bubble in cells)
            {
                if (bubble is IRandomizable)
                    ((IRandomizable)bubble).Randomize();
            }
        }

        /// <summary>
        /// Starts a test only when Save returns true, which never happens for a level that has no
        /// file name yet.
        /// </summary>
        public virtual void Test()
        {
            if (Save())
                TestLevel(fileNameWithoutExt);
        }

        private void OnSaveButtonClicked()
        {
            this.Save();
        }

        private void OnSaveAsButtonClicked()
        {
            SaveAs();
        }

        private void OnLoadButtonClicked()
        {
        }

        private void OnNewButtonClicked()
        {
            this.New();
        }

        /// <summary>
        /// Besides clearing the board and applying the defaults, setting the empty name resets
        /// levelIndex to 0 and blanks the level name label.
        /// </summary>
        private void New()
        {
            this.ClearBoard();
            SetDefaultLevelSettings();
            this.fileNameWithoutExt = string.Empty;
            this.levelName.text = fileNameWithoutExt;
        }

        private void OnClearButtonClicked()
        {
            this.ClearBoard();
        }

        /// <summary>
        /// Keeps a reference to the cells before Clear, then destroys each bubble's GameObject;
        /// Unity defers Destroy until the end of the frame.
        /// </summary>
        private void ClearBoard()
        {
            var cells = this.board.cells;
            this.board.Clear();
            foreach (var bubble in cells)
                GameObject.Destroy(bubble.gameObject);
        }

        private void OnTopButtonClicked()
        {
            this.Top();
        }

        private void OnBottomButtonClicked()
        {
            this.Bottom();
        }

        private void OnRandomizeButtonClicked()
        {
            this.Randomize();
        }

        private void OnRedrawButtonClicked()
        {
            this.Redraw();
        }

        /// <summary>
        /// Scrolls to the bottom after trimming, the same pair of steps that Save runs.
        /// </summary>
        private void OnTrimButtonClicked()
        {
            this.Trim();
            this.Bottom();
        }

        private void OnPlayButtonClicked()
        {
            this.Test();
        }

        /// <summary>
        /// Parses the entered text into the blue weight. On a parse failure the stored weight is
        /// left at its current value. Either way, the pair's WeightChangedEvent handler in Bind
        /// writes the value back into the field. The five handlers below follow the same pattern
        /// for their own colors.
        /// </summary>
        private void OnBlueWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Blue].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Blue].weight = this.colorWeightPair[BubbleColorMask.Blue].weight;
        }

        private void OnGreenWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Green].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Green].weight = this.colorWeightPair[BubbleColorMask.Green].weight;
        }

        private void OnRedWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Red].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Red].weight = this.colorWeightPair[BubbleColorMask.Red].weight;
        }

        private void OnYellowWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Yellow].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Yellow].weight = this.colorWeightPair[BubbleColorMask.Yellow].weight;
        }

        private void OnPurpleWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Purple].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Purple].weight = this.colorWeightPair[BubbleColorMask.Purple].weight;
        }

        private void OnTealWeightInputWeightEditEnd(string text)
        {
            float weight;
            if (float.TryParse(text, out weight))
                this.colorWeightPair[BubbleColorMask.Teal].weight = weight;
            else
                this.colorWeightPair[BubbleColorMask.Teal].weight = this.colorWeightPair[BubbleColorMask.Teal].weight;
        }

        /// <summary>
        /// Each starting bubble button writes its color into its own slot: button 1 to index 0,
        /// button 2 to index 1 and button 3 to index 2.
        /// </summary>
        private void OnStartingBubble1ButtonChanged(BubbleColorMask color)
        {
            this.levelData.startingBubbles[0] = color;
        }

        private void OnStartingBubble2ButtonChanged(BubbleColorMask color)
        {
            this.levelData.startingBubbles[1] = color;
        }

        private void OnStartingBubble3ButtonChanged(BubbleColorMask color)
        {
            this.levelData.startingBubbles[2] = color;
        }

        /// <summary>
        /// The cast to short is unchecked, so values above 32767 wrap to negative ones: 40000
        /// becomes -25536.
        /// </summary>
        private void OnBubbleCounterGUIChanged(int value)
        {
            this.levelData.bubbleCount = (short)value;
        }

        /// <summary>
        /// Weight changed handlers, one per color: they show the new weight in the matching input
        /// field.
        /// </summary>
        private void OnBlueWeightChanged(float value)
        {
            this.blueWeightInputField.text = value.ToString();
        }
        private void OnGreenWeightChanged(float value)
        {
            this.greenWeightInputField.text = value.ToString();
        }
        private void OnRedWeightChanged(float value)
        {
            this.redWeightInputField.text = value.ToString();
        }
        private void OnYellowWeightChanged(float value)
        {
            this.yellowWeightInputField.text = value.ToString();
        }
        private void OnPurpleWeightChanged(float value)
        {
            this.purpleWeightInputField.text = value.ToString();
        }
        private void OnTealWeightChanged(float value)
        {
            this.tealWeightInputField.text = value.ToString();
        }

        /// <summary>
        /// Routes a change of a starting bubble slot to the button for that slot. Only indices 0 to
        /// 2 have buttons; any other index is logged as an error.
        /// </summary>
        private void OnStartingBubbleChanged(int index)
        {
            switch (index)
            {
                case 0:
                    this.OnStartingBubble1Changed(this.levelData.startingBubbles[0]);
                    break;
                case 1:
                    this.OnStartingBubble2Changed(this.levelData.startingBubbles[1]);
                    break;
                case 2:
                    this.OnStartingBubble3Changed(this.levelData.startingBubbles[2]);
                    break;
                default:
                    LogIt.Error(this, "OnStartingBubbleChanged does not know how to handle index " + index);
                    break;
            }
        }

        private void OnStartingBubble1Changed(BubbleColorMask color)
        {
            this.startingBubble1Button.activeColorMask = color;
        }

        private void OnStartingBubble2Changed(BubbleColorMask color)
        {
            this.startingBubble2Button.activeColorMask = color;
        }

        private void OnStartingBubble3Changed(BubbleColorMask color)
        {
            this.startingBubble3Button.activeColorMask = color;
        }

        /// <summary>
        /// Pushes the level data's bubble count back to the counter UI.
        /// </summary>
        private void OnBubbleCountChanged(int value)
        {
            this.bubbleCounterUI.value = value;
        }

        /// <summary>
        /// Each tab shows its own panel while it is on and hides that panel while it is off.
        /// </summary>
        private void OnObstacleTabValueChanged(bool isOn)
        {
            this.obstaclesPanel.gameObject.SetActive(isOn);
        }
        private void OnRandomsTabValueChanged(bool isOn)
        {
            this.randomsPanel.gameObject.SetActive(isOn);
        }
        private void OnTuningTabValueChanged(bool isOn)
        {
            this.tuningPanel.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// Undo history for the board, created in Awake and reset after each load.
        /// </summary>
        protected BoardTimeLord UndoTimeLord { get; private set; }
    }

}
