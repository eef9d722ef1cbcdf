/*
 * Starts background music once the game initializer reports loaded level data. The level data is
 * stored, and GameMusicAudioClips then resolves a clip, possibly asynchronously. HandleMusicReady
 * plays that clip. If the clip is null, it falls back to the serialized boss clip on boss modes,
 * or to the default level clip otherwise.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class PlayMusicInGameplay : MonoBehaviour
    {
        [SerializeField] private MivilinGameInitializer m_gameInitializer;
        [SerializeField] private string m_resourcePathToBossMusic;
        [SerializeField] private string m_resourcePathToDefaultMusic;

        [SerializeField] private string m_resourcePathToSmurfetteMusic;
        [SerializeField] private string m_resourcePathToClumsyMusic;
        [SerializeField] private string m_resourcePathToHeftyMusic;
        [SerializeField] private string m_resourcePathToBrainyMusic;

        [SerializeField] private AudioClip m_defaultBossMusic;
        [SerializeField] private AudioClip m_defaultLevelMusic;
        
        /// <summary>
        /// Kept because the music callback receives only a clip, and the fallback still needs the
        /// game mode.
        /// </summary>
        private ILevelData m_lannodexLevelData;

        private AudioClip m_loadedAudioClip;


        /// <summary>
        /// Subscribe while enabled so that only an active component starts music.
        /// </summary>
        void OnEnable()
        {
            m_gameInitializer.LevelDataLoaded += HandleLevelDataLoaded;
        }

        void OnDisable()
        {
            m_gameInitializer.LevelDataLoaded -= HandleLevelDataLoaded;
        }

        void HandleLevelDataLoaded(ILevelData lData)
        {
            m_lannodexLevelData = lData;
            PlaySuperMivilinMusic(lData);
        }

        private void PlaySuperMivilinMusic(ILevelData lData)
        {
            GameMusicAudioClips.GetMusic(lData, HandleMusicReady);
        }

        void HandleMusicReady(AudioClip clip)
        {
            // The boss fallback needs m_defaultBossMusic to be assigned. Without it, boss levels
            // also fall through to the default level clip.
            if (clip != null)
            {
                AudioManager.instance.PlayBackgroundMusic(clip);
            }
            else if (IsBossLevel(m_lannodexLevelData) && m_defaultBossMusic)
            {
                //Back up, incase downloaded music not plays
                AudioManager.instance.PlayBackgroundMusic(m_defaultBossMusic);
            }
            else
            {
                //Again, back up incase nothing plays
                AudioManager.instance.PlayBackgroundMusic(m_defaultLevelMusic);
            }
        }

        /// <summary>
        /// Uses the same two boss modes that GameMusicAudioClips checks when it picks the boss
        /// track.
        /// </summary>
        bool IsBossLevel(ILevelData lData)
        {
            return lData.GameMode == GameMode.BossOnly.ToString() ||
                   lData.GameMode == GameMode.BossWithNpc.ToString();
        }
    }
}
