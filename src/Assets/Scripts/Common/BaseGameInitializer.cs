/*
 * Passes level settings to the next scene through a static dictionary keyed by string, then starts
 * the level when the scene's initializer runs Start. Callers store values with
 * SetLevelConfiguration before loading a scene with PlayLevel. On Start, the subclass supplies
 * level data through GetLevelData, and the testing flag chooses which of its two setup methods
 * receives that data. The dictionary is static, so every initializer instance reads the same
 * values, and they stay until overwritten.
 */
using QuameVio.Lannodex;
using UnityEngine;
using System.Collections.Generic;
// using LogIt = global::LogIt; (CS0576: an alias may not share the name of the global LogIt it points at)

namespace QuameVio.BubbleShooter
{
    public abstract class BaseGameInitializer : MonoBehaviour
    {
        #region public const parameters

        /// <summary>
        /// These are keys into the shared level configuration, and only isTestingKey is read in
        /// this class.
        /// </summary>
        public const string levelIndexKey = "levelIndex";
        public const string levelFileNameKey = "levelFileName";
        public const string isTestingKey = "isTesting";
        public const string isInfinityMode = "isInfinity";
        public const string isMiniMapLevel = "isMiniMapLevel";
        public const string isGymLevel = "isGymLevel";
        public const string gymDataKey = "gymDataKey";

        #endregion
        
        #region protected parameters

        [SerializeField]
        private LannodexGameplayHud m_hud;

        #endregion
        
        #region private parameters

        /// <summary>
        /// Every subclass shares this dictionary; the levelConfiguration accessor creates it on
        /// first use and is the only code that reads it.
        /// </summary>
        private static Dictionary<string, object> s_levelConfiguration;

        #endregion

        #region accessor

        public LannodexGameplayHud hud
        {
            get { return m_hud; }
        }  
        
        private static Dictionary<string, object> levelConfiguration
        {
            get
            {
                if(s_levelConfiguration == null)
                {
                    s_levelConfiguration = new Dictionary<string, object>();
                }
                return s_levelConfiguration;
            }
        }
        
        #endregion

        #region unity methods
        
		private void Start()
		{
            // A missing key, or a stored value that is not a bool, starts a normal game.
            bool isTesting = GetLevelConfiguration(isTestingKey, false);
            // The level data is fetched before either setup method runs, because both methods take
            // it as their argument.
            ILevelData levelData = GetLevelData();

            if (isTesting)
				InitalizeTestGame(levelData);
			else
                InitializeGame(levelData);
		}

		#endregion
        
        #region public methods
        
        /// <summary>
        /// Legacy load map.
        /// How to use: BaseGameInitializer.PlayLevel("GAME_MAP_SCREEN_3_1", true);
        /// </summary>
        public static void PlayLevel(string sceneName, bool useMapZoom = false)
        {
            // When useMapZoom is true, no scene is loaded and only the error is logged.
            if (useMapZoom)
            {
                LogIt.Error("BaseGameInitializer", "You are using the wrong method to load map with zoom. Use PlayLevelWithMapZoom() instead.");
            }
            else
            {
                LoadingScreen.LoadLevel(sceneName);
            }
        }
        
        public static void SetLevelConfiguration(string key, object value)
        {
            // A new key is added first and then assigned, so a later call replaces an earlier
            // value, and null is stored as given.
            if (!levelConfiguration.ContainsKey(key))
                levelConfiguration.Add(key, null);

            levelConfiguration[key] = value;
        }

        public static T GetLevelConfiguration<T>(string key, T defaultValue = default(T))
        {
            if (levelConfiguration.ContainsKey(key))
            {
                // The type test guards the cast: an int stored under a key that is read as bool,
                // or a stored null, returns defaultValue instead of throwing.
                if (levelConfiguration[key] is T)
                    return (T)(levelConfiguration[key]);
                else
                    return defaultValue;
            }
            
            return defaultValue;
        }

        #endregion
        
        #region protected methods

        /// <summary>
        /// Sets up the level for the game
        /// </summary>
        protected abstract void InitializeGame(ILevelData loadedLevel);

        /// <summary>
        /// Sets up the level for test game
        /// </summary>
        protected abstract void InitalizeTestGame(ILevelData loadedLevel);

        // Loads level data for game
        protected abstract ILevelData GetLevelData();

        #endregion
    }
}
