/*
 * Chooses where level data comes from according to configuration flags, instantiates either the
 * live game prefab or the test game prefab with that data, and gives each bubble shooter the game
 * creates a fresh board instance. GetLevelData checks the gym, test, infinity and minimap flags in
 * that order, falling back to the regular level database, then raises LevelDataLoaded and passes
 * the data to FtueManager. The game raises BubbleShooterInstantiated into
 * HandleBubbleShooterInstantiated, which sets the board, hands boss shooters the animation loader
 * and re-raises the event; OnDestroy removes that subscription from the stored game.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    using BubbleShooter = QuameVio.BubbleShooter.BubbleShooter;
    using Game = QuameVio.ExampleProject.Game;

    public class MivilinGameInitializer : BaseGameInitializer, IInstaniateBubbleShooter
    {
        #region Events

        public event Action<ILevelData> LevelDataLoaded;

        public event Action<BubbleShooter> BubbleShooterInstantiated;

        /// <summary>
        /// Starts with a no-op handler so it can be raised without a null check, unlike the other
        /// two events.
        /// </summary>
        public event Action<LannodexActualGame> ActualGameInstantiated = _ => { };

        #endregion

        #region Properties

        /// <summary>
        /// Resolves NewPopupService.Instance on each access; nothing is cached here.
        /// </summary>
        private IPopupService PopupService
        {
            get
            {
                return NewPopupService.Instance;
            }
        }

        #endregion

        #region Unity Variables
#pragma warning disable 0649
        [SerializeField]
        private LannodexActualGame gamePrefab;
        [SerializeField]
        private TestGame testPrefab;
        [SerializeField]
        private HeartService m_monoHeartService;
        [SerializeField]
        private PapaQuestService m_papaQuestService;
        [SerializeField]
        private MivilinInventory m_inventory;
        [SerializeField]
        private Board m_boardPrefab;
        [SerializeField]
        private BossAnimationLoader m_bossAnimationLoader;

        [SerializeField]
        private Animator m_starShowerBackgroundAnimator;
#pragma warning restore 0649
        #endregion

        public const string startBoostersKey = "startBoosters";

        /// <summary>
        /// Holds the last game created, live or test, so OnDestroy can unsubscribe from it.
        /// </summary>
        private Game m_game;

        protected override void InitializeGame(ILevelData lData)
        {
            LogIt.Log(this, "Initializing game");
            LannodexActualGame _gameInstance = Instantiate(gamePrefab);
            _gameInstance.m_papaQuestService = m_papaQuestService;
            m_game = _gameInstance;//for the use of tests
            // Listeners are notified before the flags are set and before Init runs, so they see an
            // uninitialised instance.
            ActualGameInstantiated(_gameInstance);

            if (FtueManager.Instance != null)
            {
                FtueManager.Instance.SetActualGame(_gameInstance);
            }

            // Subscribed before Init so a shooter created during Init still reaches
            // HandleBubbleShooterInstantiated.
            _gameInstance.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
            _gameInstance.isInfinityLevel = isInfinityGame;
            _gameInstance.isMinimapLevel = isMinimapGame;

            _gameInstance.starShowerAnimator = m_starShowerBackgroundAnimator;
            // The index defaults to 0 when none is configured and goes to Init unchanged, while
            // GetRealLevelData adds one for its database lookup.
            int _currentLevelID = GetLevelConfiguration(levelIndexKey, 0);
            _gameInstance.Init(_currentLevelID, lData, m_monoHeartService, PopupService, m_inventory, hud);
        }

        /// <summary>
        /// Test games get a level file name instead of an index, take no heart service, and are not
        /// reported to ActualGameInstantiated or FtueManager.
        /// </summary>
        protected override void InitalizeTestGame(ILevelData lData)
        {
            TestGame _gameInstance = Instantiate(testPrefab);
            m_game = _gameInstance;//for the use of tests
            _gameInstance.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;

            string _levelFile = GetLevelConfiguration(levelFileNameKey, (string)null);

            _gameInstance.Init(_levelFile, lData, PopupService, m_inventory, hud);
        }

        private void HandleBubbleShooterInstantiated(BubbleShooter newBubbleShooter)
        {
            // A new board is created for every shooter and assigned before any subscriber or
            // FtueManager hears of it, so they can rely on Board being set.
            newBubbleShooter.Board = Instantiate(m_boardPrefab);
            AssignBossAnimationLoaderIfBossLevel(newBubbleShooter);
            if (BubbleShooterInstantiated != null)
            {
                BubbleShooterInstantiated(newBubbleShooter);
            }

            if (FtueManager.Instance != null)
            {
                FtueManager.Instance.SetBubbleShooter(newBubbleShooter);
            }
        }

        private void AssignBossAnimationLoaderIfBossLevel(BubbleShooter bShooter)
        {
            // Only BossBubbleShooter instances receive the animation loader; other shooters are
            // left untouched.
            BossBubbleShooter _bossBubbleShooter = bShooter as BossBubbleShooter;
            if (_bossBubbleShooter != null)
            {
                _bossBubbleShooter.bossAnimationLoader = m_bossAnimationLoader;
            }
        }

        private void OnDestroy()
        {
            if (m_game != null)
            {
                m_game.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
            }
        }

        protected override ILevelData GetLevelData()
        {
            ILevelData _levelData;

            // A set gym flag wins over test, infinity and minimap, and regular levels are used
            // when no flag is set.
            if (isGymGame)
            {
                _levelData = GetGymLevelData();
            }
            else if (isTestGame)
            {
                _levelData = GetTestData();
            }
            else if (isInfinityGame)
            {
                _levelData = GetInfinityModeLevelData();
            }
            else if (isMinimapGame)
            {
                _levelData = GetMinimapLevelData();
            }
            else
            {
                _levelData = GetRealLevelData();
            }

            // Null data skips LevelDataLoaded, but FtueManager below still receives it, null
            // included.
            if (_levelData != null && LevelDataLoaded != null)
            {
                LevelDataLoaded(_levelData);
            }

            if (FtueManager.Instance != null)
            {
                FtueManager.Instance.SetLevelData(_levelData);
            }

            return _levelData;
        }

        private ILevelData GetTestData()
        {
            string _levelFile = GetLevelConfiguration(levelFileNameKey, (string)null);

            ILevelData _levelData;
            // Loads the test level from Resources by its configured file name; a failed load
            // returns null.
            if (LevelLoader.Instance.TryLoadFromResources(_levelFile, out _levelData))
            {
                return _levelData;
            }

            return null;
        }

        private ILevelData GetInfinityModeLevelData()
        {
            ILevelData _levelData = InfinityModeLevelDatabase.GetCurrentInfinityLevelData();
            return _levelData;
        }

        private ILevelData GetRealLevelData()
        {
            int _currentLevelID = GetLevelConfiguration(levelIndexKey, 0);
            // A stored index of 4 is looked up as level 5 in LevelDatabase.
            ILevelData _levelData = LevelDatabase.GetLevelData(_currentLevelID + 1);
            return _levelData;
        }

        private ILevelData GetMinimapLevelData()
        {
            int _currentLevelIndex = GetLevelConfiguration(levelIndexKey, 0);
            MinimapEvent.MinimapEventData _currentAndActiveEvent = MinimapEvent.MinimapEventManager.Instance.GetActiveEvent();

            // Guards the file lookup: with three files in the active event, index 3 or -1 logs an
            // error and returns null.
            if (_currentAndActiveEvent == null
                || _currentAndActiveEvent.levelsFileList == null
                || _currentLevelIndex < 0 || _currentLevelIndex >= _currentAndActiveEvent.levelsFileList.Length)
            {
                LogIt.Error(this, "null currentAndActiveEvent or we cannot find levelsFileList for levelIndex " + _currentLevelIndex);
                return null;
            }

            string _filename = _currentAndActiveEvent.levelsFileList[_currentLevelIndex];
            ILevelData _levelData;
            // Minimap levels are loaded through the download manager rather than from Resources.
            if (LevelLoader.Instance.TryLoadFromDownloadManager(_filename, out _levelData))
            {
                return _levelData;
            }

            return null;
        }

        private ILevelData GetGymLevelData()
        {
            ILevelData _levelData = GetLevelConfiguration<ILevelData>(gymDataKey, null);

            // Clearing both values makes gym data single use: a later GetLevelData call no longer
            // sees the gym flag and moves on to the other sources.
            SetLevelConfiguration(isGymLevel, false);
            SetLevelConfiguration(gymDataKey, (ILevelData)null);

            return _levelData;
        }

        private bool isTestGame
        {
            get { return GetLevelConfiguration(isTestingKey, false); }
        }

        private bool isInfinityGame
        {
            get { return GetLevelConfiguration(isInfinityMode, false); }
        }

        private bool isMinimapGame
        {
            get { return GetLevelConfiguration(isMiniMapLevel, false); }
        }

        private bool isGymGame
        {
            get { return GetLevelConfiguration(isGymLevel, false); }
        }
    }
}
