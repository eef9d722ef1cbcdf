/*
 * Extends the shared bubble-shooter level editor with Lannodex settings: game mode, super type,
 * super quantity and super color, boss freeze balls, and counter attacks. Bind hooks the
 * dropdowns, tabs and input fields to handlers, and each handler writes one value into the
 * ILevelData returned by GetLevelData. Unbind removes the same hooks. Load works the other way: it
 * copies a loaded level's values into the current data and pushes them back into the widgets. It
 * then lets base.Load place the bubbles. Awake must build the NPC paintables and the ViewModel
 * before base.Awake runs, because a load can happen inside that chain.
 */
namespace QuameVio.Lannodex
{
    using System;
    using Lannodex.LevelEditor;
    using QuameVio.BubbleShooter;
    using QuameVio.BubbleShooter.LevelEditor;
    using UnityEngine;
    using UnityEngine.UI;

    public class LannodexLevelEditor : QuameVio.BubbleShooter.LevelEditor.LevelEditor, IUndo
    {
        [SerializeField]
        private LevelEditorView m_view;

        public LevelEditorViewModel ViewModel { get; private set; }
        /// <summary>
        /// Calls GetLevelData on every read, so the location picker writes into whatever data the
        /// editor holds at that moment.
        /// </summary>
        public ILevelData levelData { get { return GetLevelData(); } }
        [SerializeField]
        private Dropdown gameModeDropdown;
        [SerializeField]
        private SuperTurningLevelEditor m_superTuning;
        [SerializeField]
        private SuperColorPicker m_superColorPicker;
        [SerializeField]
        private Toggle m_npcBubblesTab;
        [SerializeField]
        private RectTransform m_npcBubblesPanel;
        [SerializeField]
        private NpcBubblePaintableGenerator m_npcPaintableGenerator;
        [SerializeField]
        private Toggle m_bossOptionsTab;
        [SerializeField]
        private RectTransform m_bossOptionsPanel;
        [SerializeField]
        private InputField m_bossFreezeBallsRequired;
        [SerializeField]
        private SegmentSeparator m_segmentSeparator;
        [SerializeField]
        private Toggle m_collectablesTab;
        [SerializeField]
        private RectTransform m_collectablesPanel;

        /// <summary>
        /// Only the game mode dropdown, super tuning and color picker are checked for null and
        /// reported with a warning. The tab, panel, input and separator references are used
        /// directly.
        /// </summary>
        protected override void Bind()
        {
            if (this.gameModeDropdown == null)
            {
                Debug.LogWarning($"{nameof(LannodexLevelEditor)} should have gameModeDropdown assigned in the editor.");
            }
            else
            {
                this.gameModeDropdown.onValueChanged.AddListener(HandleNewGameMode);
            }

            if (this.m_superTuning == null)
            {
                Debug.LogWarning($"{nameof(LannodexLevelEditor)} should have {nameof(m_superTuning)} assigned in the inspector.");
            }
            else
            {
                this.m_superTuning.QuantityRequiredChanged += this.HandleSuperQuantityChanged;
                this.m_superTuning.SuperTypeChanged += this.HandleSuperTypeChanged;
            }

            if (this.m_superColorPicker == null)
            {
                Debug.LogWarning($"{nameof(LannodexLevelEditor)} should have {nameof(m_superColorPicker)} assigned in the inspector.");
            }
            else
            {
                this.m_superColorPicker.NewSuperColorPicked += this.HandleNewSuperColor;
            }

            this.m_npcBubblesTab.onValueChanged.AddListener(HandleNpcBubblesTabValueChanged);
            this.m_bossOptionsTab.onValueChanged.AddListener(HandleBossOptionsTabValueChanged);
            this.m_bossFreezeBallsRequired.onEndEdit.AddListener(HandleBossFreezeBallsRequiredEndEdit);
            this.m_collectablesTab.onValueChanged.AddListener(HandleCollectablesTabValueChanged);

            // The board must be assigned before Init, because Init subscribes to the board's
            // BoardSizeChanged event and starts the delayed first draw.
            this.m_segmentSeparator.board = this.board;
            this.m_segmentSeparator.Init();

            // The Lannodex hooks are in place before base.Bind runs.
            base.Bind();
        }

        protected override void Unbind()
        {
            if (this.gameModeDropdown != null)
            {
                this.gameModeDropdown.onValueChanged.RemoveListener(HandleNewGameMode);
            }
            if (this.m_superTuning != null)
            {
                this.m_superTuning.QuantityRequiredChanged -= this.HandleSuperQuantityChanged;
                this.m_superTuning.SuperTypeChanged -= this.HandleSuperTypeChanged;
            }
            if (this.m_superColorPicker != null)
            {
                this.m_superColorPicker.NewSuperColorPicked -= this.HandleNewSuperColor;
            }

            this.m_npcBubblesTab.onValueChanged.RemoveListener(HandleNpcBubblesTabValueChanged);
            this.m_bossOptionsTab.onValueChanged.RemoveListener(HandleBossOptionsTabValueChanged);
            this.m_bossFreezeBallsRequired.onEndEdit.RemoveListener(HandleBossFreezeBallsRequiredEndEdit);
            this.m_collectablesTab.onValueChanged.RemoveListener(HandleCollectablesTabValueChanged);

            base.Unbind();
        }

        /// <summary>
        /// Parses the text as a short. Input such as "abc" or "40000" fails to parse, so
        /// FreezeBallsRequired keeps its previous value and no error is logged.
        /// </summary>
        private void HandleBossFreezeBallsRequiredEndEdit(string inputFieldString)
        {
            short freezeBallsRequired = -1;
            if (short.TryParse(inputFieldString, out freezeBallsRequired))
            {
                var data = this.GetLevelData();
                data.LannodexData.FreezeBallsRequired = freezeBallsRequired;
            }
        }

        public override void Awake()
        {
            this.m_npcPaintableGenerator.InstantiateNpcPaintables();

            // Must instantiate npc paintables before the ViewModel can be created, and must create ViewModel before a Load can happen later in this method chain.
            ViewModel = new LevelEditorViewModel(this);
            m_view.ViewModel = ViewModel;

            // Do base last
            base.Awake();
        }

        /// <summary>
        /// Toggle listeners only fire when a value changes, so each panel's visibility is first
        /// matched to its tab's starting state here.
        /// </summary>
        protected override void Start()
        {
            // Perform NPC Options tab value changed to initially sync UI
            HandleNpcBubblesTabValueChanged(m_npcBubblesTab.isOn);

            // Perform BossOptions tab value changed to initially sync UI
            HandleBossOptionsTabValueChanged(m_bossOptionsTab.isOn);

            // Perform CollectionPanel tab value changed to initially sync UI
            HandleCollectablesTabValueChanged(m_collectablesTab.isOn);

            // Do base last
            base.Start();
        }

        private void HandleNpcBubblesTabValueChanged(bool isOn)
        {
            this.m_npcBubblesPanel.gameObject.SetActive(isOn);
        }

        private void HandleBossOptionsTabValueChanged(bool isOn)
        {
            this.m_bossOptionsPanel.gameObject.SetActive(isOn);
        }

        private void HandleCollectablesTabValueChanged(bool isOn)
        {
            this.m_collectablesPanel.gameObject.SetActive(isOn);
        }

        private void HandleSuperTypeChanged(string newSuperType)
        {
            var data = this.GetLevelData();
            data.LannodexData.SuperType = newSuperType;
            Debug.Log("Set superType to " + newSuperType);
        }

        private void HandleNewSuperColor(BubbleColorMask newSuperColor)
        {
            var data = this.GetLevelData();
            data.LannodexData.SuperColor = newSuperColor.ToString();
            Debug.Log("Set superColor to " + newSuperColor);
        }

        /// <summary>
        /// A failed parse in SuperTurningLevelEditor arrives here as -1 and is stored unchanged.
        /// </summary>
        private void HandleSuperQuantityChanged(short bubblesRequiredForSuper)
        {
            var data = this.GetLevelData();
            data.LannodexData.SuperBubblesRequired = bubblesRequiredForSuper;
            Debug.Log("Set superBubblesRequired to " + bubblesRequiredForSuper);
        }

        /// <summary>
        /// The dropdown index is ignored. The mode comes from the caption text, parsed ignoring
        /// case, so a caption "bossonly" gives GameMode.BossOnly, which is stored as "BossOnly".
        /// </summary>
        private void HandleNewGameMode(int ignored)
        {
            if (gameModeDropdown == null)
            {
                Debug.LogWarning("How did HandleNewGameMode even get called?");
                return;
            }

            var pickedMode = (GameMode)Enum.Parse(typeof(GameMode), gameModeDropdown.captionText.text, true);
            var data = this.GetLevelData();
            data.GameMode = pickedMode.ToString();

            // Segment markers are shown only for the two boss modes. For a mode not listed, an
            // error is logged and the separator keeps its current visibility.
            switch (pickedMode)
            {
                case GameMode.BossOnly:
                case GameMode.BossWithNpc:
                    this.m_segmentSeparator.isVisible = true;
                    break;
                case GameMode.PopBubbles:
                case GameMode.RescueMivilin:
                    this.m_segmentSeparator.isVisible = false;
                    break;
                default:
                    Debug.LogError($"GameMode {pickedMode} is not supported.");
                    break;
            }

            Debug.Log("Changed game mode to " + data.GameMode);
        }

        private void ValidateLevelData(ILevelData mivilinLevelData)
        {
        }

        /// <summary>
        /// The path is plain concatenation, so resourcesLoadPath must end with its own separator:
        /// "Levels/" + "level_01" gives "Levels/level_01". Returns null when the loader reports
        /// failure.
        /// </summary>
        protected override ILevelData LoadLevelDataFromFile(
            string fileNameWithoutExt, string resourcesLoadPath)
        {
            ILevelData result;
            var fullPath = resourcesLoadPath + fileNameWithoutExt;
            if (LevelLoader.Instance.TryLoadFromResourcesPath(fullPath, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Copies the Lannodex settings from the loaded data into the current level data and the
        /// widgets, then calls base.Load with the loaded data for the board contents. Returns false
        /// only for null input, otherwise whatever base.Load returns.
        /// </summary>
        protected override bool Load(ILevelData iLevelData)
        {
            var levelData = this.GetLevelData();
            var loading = iLevelData;

            if (loading == null)
            {
                Debug.LogError("Error converting levelData to type LannodexLevelData. " +
                    $"levelData type is {iLevelData?.GetType()}");
                return false;
            }
            else
            {
                // The game mode is written back into the loaded object itself, so the parse below
                // never sees an empty string.
                if (string.IsNullOrEmpty(loading.GameMode))
                {
                    Debug.LogWarning("LevelData was missing a game mode! Setting to \"PopBubbles\" as default.");
                    loading.GameMode = GameMode.PopBubbles.ToString();
                }

                var loadedGameMode = (GameMode)Enum.Parse(typeof(GameMode), loading.GameMode, true);

                // Selects the option whose text matches the mode name. When the index changes, the
                // Dropdown raises onValueChanged and HandleNewGameMode updates the segment
                // separator. If no option matches, the dropdown stays as it was.
                for (int i = 0; i < gameModeDropdown.options.Count; i++)
                {
                    if (gameModeDropdown.options[i].text == loadedGameMode.ToString())
                    {
                        gameModeDropdown.value = i;
                        break;
                    }
                }

                levelData.GameMode = loadedGameMode.ToString();

                // Save loaded into levelData
                m_superTuning.superType =
                    levelData.LannodexData.SuperType = loading.LannodexData.SuperType;
                // Both values are assigned in a chain into the level data and the widget. Setting
                // InputField.text does not raise onEndEdit, so the level data has to be written
                // here directly and not through HandleSuperQuantityChanged.
                m_superTuning.bubblesRequired =
                    levelData.LannodexData.SuperBubblesRequired = loading.LannodexData.SuperBubblesRequired;
                levelData.LannodexData.SuperColor = loading.LannodexData.SuperColor;

                // The picker is only moved for an exact enum name such as "Red". Any other string
                // stays in the level data while the picker keeps its previous color. Setting color
                // does not raise NewSuperColorPicked.
                if (!string.IsNullOrEmpty(loading.LannodexData.SuperColor) && Enum.IsDefined(typeof(BubbleColorMask), loading.LannodexData.SuperColor))
                {
                    m_superColorPicker.color =
                        (BubbleColorMask)Enum.Parse(typeof(BubbleColorMask), loading.LannodexData.SuperColor);
                }

                levelData.LannodexData.FreezeBallsRequired = loading.LannodexData.FreezeBallsRequired;
                m_bossFreezeBallsRequired.text = levelData.LannodexData.FreezeBallsRequired.ToString();

                // Keeps at least six counter-attack slots. A current array of length 4 becomes a
                // new array of 6, with the old four copied to the front and slots 4 and 5 left at
                // their default.
                if (levelData.LannodexData.BossCounterAttacks == null)
                {
                    levelData.LannodexData.BossCounterAttacks = new CounterAttackSetting[6];
                }
                else if (levelData.LannodexData.BossCounterAttacks.Length < 6)
                {
                    var loadedCounterAttacks = levelData.LannodexData.BossCounterAttacks;
                    levelData.LannodexData.BossCounterAttacks = new CounterAttackSetting[6];
                    loadedCounterAttacks.CopyTo(levelData.LannodexData.BossCounterAttacks, 0);
                }

                // The loaded entries then overwrite the current array from index 0. Slots past the
                // loaded length keep their earlier values.
                if (loading.LannodexData.BossCounterAttacks != null)
                {
                    loading.LannodexData.BossCounterAttacks.CopyTo(levelData.LannodexData.BossCounterAttacks, 0);
                }

                // Use base to place the level into ( board, ghostBoard and others )
                var success = base.Load(iLevelData);
                return success;
            }
        }

        /// <summary>
        /// A fresh level starts as PopBubbles with a red super color. The nested initializer sets
        /// SuperColor on the existing LannodexData object and does not create one, so that member
        /// must already be non-null after construction.
        /// </summary>
        protected override ILevelData InitializeLevelData()
        {
            return new LannodexLevelData
            {
                GameMode = GameMode.PopBubbles.ToString(),
                LannodexData =
                {
                    SuperColor = BubbleColorMask.Red.ToString()
                }
            };
        }

        /// <summary>
        /// The undo methods only pass through to UndoTimeLord.
        /// </summary>
        public void TakeSnapshot()
        {
            UndoTimeLord.TakeSnapshot();
        }

        public void Undo()
        {
            UndoTimeLord.Undo();
        }

        public void Redo()
        {
            UndoTimeLord.Redo();
        }
    }
}
