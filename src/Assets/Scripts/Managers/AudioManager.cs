/*
 * A singleton MonoBehaviour that plays sound effects and background music on AudioSources taken
 * from an AudioSourcePool, with per-clip settings built from a serialized list. Each sound effect
 * is tracked under an increasing integer id. A clip can start at most once per frame. Clips
 * flagged as stings lower the music volume, and Update watches them, while clips flagged stopBgm
 * fade the music out. A new music track cross-fades in: the old source fades over one second and
 * waits in stoppingBgms, and the new one fades in after a one-second delay. Once a second,
 * RecycleLoop returns finished effect and music sources to the pool. Effect and music volumes
 * persist in PlayerPrefs, and per-channel multipliers scale effects only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class AudioClipConfiguration
{
    /// <summary>
    /// The effect's final volume is this value times the global sfxVolume times its channel's
    /// multiplier.
    /// </summary>
    public float volume = 1.0f;
    public bool loop = false;
    public bool stopBgm = false; // if playing stops Bgm
    public bool isSting = false; // when playing, reduces Bgm volume
    /// <summary>
    /// Used as the key into channelVolumes; a channel with no entry there gets a multiplier of 1.
    /// </summary>
    public int channel = 0;
}


[Serializable]
public class AudioConfigPair
{
    public string note;
    public AudioClip audioClip;
    public AudioClipConfiguration config;

    public AudioConfigPair()
    {
        config = new AudioClipConfiguration();
    }

    /// <summary>
    /// Builds a new AudioClipConfiguration rather than sharing `other.config`, so later edits to
    /// either pair's settings do not affect the other.
    /// </summary>
    public AudioConfigPair(AudioConfigPair other)
    {
        note = other.note;
        audioClip = other.audioClip;
        config = new AudioClipConfiguration();
        config.volume = other.config.volume;
        config.loop = other.config.loop;
        config.stopBgm = other.config.stopBgm;
        config.isSting = other.config.isSting;
        config.channel = other.config.channel;
    }
}

public class AudioManager : MonoBehaviour
{
    private static AudioManager s_instance;

    [SerializeField]
    private List<AudioConfigPair> configurations;

    private Dictionary<AudioClip, AudioClipConfiguration> m_audioClipConfigurations;
    /// <summary>
    /// Built once, on first access, from the serialized list. Pairs with no clip are skipped, and
    /// for a duplicate clip the first pair wins and a warning is logged. The dictionary holds the
    /// pairs' own config objects, so their field values stay shared, but pairs added to the list
    /// afterwards are never picked up.
    /// </summary>
    public Dictionary<AudioClip, AudioClipConfiguration> audioClipConfigurations
    {
        get
        {
            if (m_audioClipConfigurations == null)
            {
                m_audioClipConfigurations = new Dictionary<AudioClip, AudioClipConfiguration>();

                if (configurations != null)
                {
                    foreach (var pair in configurations)
                    {
                        if (pair.audioClip == null)
                        {
                            continue;
                        }

                        if (m_audioClipConfigurations.ContainsKey(pair.audioClip))
                        {
                            LogIt.Warn("AudioManager", "Found duplicate audio clip configuration. Audio Clip: " + pair.audioClip.name);
                            continue;
                        }

                        m_audioClipConfigurations.Add(pair.audioClip, pair.config);
                    }
                }
            }
            return m_audioClipConfigurations;
        }
    }


    private AudioSourcePool m_audioSourcePool;
    /// <summary>
    /// Uses an AudioSourcePool on the same GameObject, adding one if there is none.
    /// </summary>
    private AudioSourcePool audioSourcePool
    {
        get
        {
            if (m_audioSourcePool == null)
            {
                m_audioSourcePool = GetComponent<AudioSourcePool>();
                if (m_audioSourcePool == null)
                {
                    m_audioSourcePool = gameObject.AddComponent<AudioSourcePool>();
                }
            }
            return m_audioSourcePool;
        }
    }

    private float? m_sfxVolume = null;
    /// <summary>
    /// Read once from the PlayerPrefs key "sfxVolume" (default 1) and cached. The setter clamps to
    /// 0..1 and saves, so setting 1.4 stores 1.
    /// </summary>
    public float sfxVolume
    {
        get
        {
            if (m_sfxVolume == null)
            {
                m_sfxVolume =PlayerPrefs.GetFloat("sfxVolume", 1.0f);
            }
            return m_sfxVolume.Value;
        }
        private set
        {
            m_sfxVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat("sfxVolume", m_sfxVolume.Value);
        }
    }

    private float? m_bgmVolume = null;
    /// <summary>
    /// Same caching and clamping as sfxVolume, under the PlayerPrefs key "bgmVolume".
    /// </summary>
    public float bgmVolume
    {
        get
        {
            if (m_bgmVolume == null)
            {
                m_bgmVolume =PlayerPrefs.GetFloat("bgmVolume", 1.0f);
            }
            return m_bgmVolume.Value;
        }
        private set
        {
            m_bgmVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat("bgmVolume", m_bgmVolume.Value);
        }
    }

    /// <summary>
    /// If no manager exists, creates a GameObject and adds one; Awake then registers it, and later
    /// copies destroy themselves.
    /// </summary>
    public static AudioManager instance
    {
        get
        {
            if (s_instance == null)
            {
                var gameObject = new GameObject("AudioManager");
                s_instance = gameObject.AddComponent<AudioManager>();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Static and only ever incremented, so ids start at 0 and never match the -1 that failed plays
    /// report.
    /// </summary>
    private static int idGenerator;
    private Dictionary<int, AudioSource> m_soundEffects;
    private Dictionary<int, AudioSource> soundEffects
    {
        get
        {
            if (m_soundEffects == null)
            {
                m_soundEffects = new Dictionary<int, AudioSource>();
            }
            return m_soundEffects;
        }
    }

    /// <summary>
    /// Maps each clip to the Time.frameCount of its last successful start, which blocks a second
    /// start in the same frame.
    /// </summary>
    private Dictionary<AudioClip, int> s_soundEffectsLastPlayed;
    private Dictionary<AudioClip, int> soundEffectsLastPlayed
    {
        get
        {
            if (s_soundEffectsLastPlayed == null)
            {
                s_soundEffectsLastPlayed = new Dictionary<AudioClip, int>();
            }
            return s_soundEffectsLastPlayed;
        }
    }

    private AudioSource activeBgm;
    private Coroutine fadeInCoroutine;
    /// <summary>
    /// True while StartBackgroundMusic is raising volume; during that time SetBackgroundMusicVolume
    /// leaves the active source alone so the fade reaches its target.
    /// </summary>
    private bool bgmTransitioningIn;
    /// <summary>
    /// The volume from the config of the current music, multiplied by bgmVolume and any sting
    /// ducking to get the source's real volume.
    /// </summary>
    private float activeBgmConfigVolume = 1f;

    /// <summary>
    /// Music sources that are fading out or stopped, kept here until RecycleFinishedSound returns
    /// them to the pool.
    /// </summary>
    private HashSet<AudioSource> m_stoppingBgms;
    private HashSet<AudioSource> stoppingBgms
    {
        get
        {
            if (m_stoppingBgms == null)
            {
                m_stoppingBgms = new HashSet<AudioSource>();
            }
            return m_stoppingBgms;
        }
    }


    /// <summary>
    /// Sources currently playing a sting clip; while any are present, music is scaled by
    /// stingVolumeMultiplier.
    /// </summary>
    private HashSet<AudioSource> m_stingsPlaying;
    private HashSet<AudioSource> stingsPlaying
    {
        get
        {
            if (m_stingsPlaying == null)
            {
                m_stingsPlaying = new HashSet<AudioSource>();
            }
            return m_stingsPlaying;
        }
    }

    private bool stingPlaying
    {
        get
        {
            return stingsPlaying.Count > 0;
        }
    }

    /// <summary>
    /// Example: config volume 1 and bgmVolume 0.8 give music at 0.8, or 0.24 while a sting plays.
    /// </summary>
    private float stingVolumeMultiplier = .3f;

    private int GetId()
    {
        var id = idGenerator;
        idGenerator += 1;
        return id;
    }

    /// <summary>
    /// Nullable so that the first Update always applies the music volume, even before any sting
    /// state is known.
    /// </summary>
    private bool? stingPlayingLastFrame;
    void Update()
    {
        // Iterates over a copy because entries are removed from stingsPlaying inside the loop.
        var stingsCopy = new HashSet<AudioSource>(stingsPlaying);
        foreach (var sting in stingsCopy)
        {
            if (sting == null)
            {
                LogIt.Error(this, "null sting");
                continue;
            }

            // Drops a source whose current clip is not, or is no longer, configured as a sting,
            // such as one the pool has reused for another clip.
            if( ! audioClipConfigurations.ContainsKey(sting.clip) || audioClipConfigurations[sting.clip].isSting == false)
            {
                stingsPlaying.Remove(sting);
                continue;
            }

            if (!sting.isPlaying)
            {
                stingsPlaying.Remove(sting);
            }
        }

        // if the sting status has changed, update the bgm volume
        if (stingPlaying != stingPlayingLastFrame || stingPlayingLastFrame == null)
        {
            // Reapplies the stored bgmVolume so that the sting multiplier is added or removed on
            // the frame the state changes.
            SetBackgroundMusicVolume(this.bgmVolume);
        }
        stingPlayingLastFrame = stingPlaying;

    }

    /// <summary>
    /// One flag is shared by all clips: after any call succeeds, every call returns false without
    /// playing until ResetOneSecondSFX clears it one second later.
    /// </summary>
    public bool PlaySFXOnceWithinOneSecond(AudioClip sfx)
    {
        if (!oneSecondSFXPlaying)
        {
            oneSecondSFXPlaying = true;
            StartCoroutine(ResetOneSecondSFX(1.0f));
            PlaySoundEffect(sfx);
            return true;
        }
        return false;
    }

    private bool oneSecondSFXPlaying = false;
    private IEnumerator ResetOneSecondSFX(float delay)
    {
        yield return new WaitForSeconds(delay);
        oneSecondSFXPlaying = false;
    }

    //Play a single clip through the sound effects source.
    public bool PlaySoundEffect(AudioClip audioClip, out int storeId)
    {
        if (audioClip == null)
        {
            LogIt.Error(this, "AudioManager cannot play a null sound.");
            storeId = -1;
            return false;
        }

        if (audioClipConfigurations.ContainsKey(audioClip))
        {
            return PlaySoundEffect(audioClip, audioClipConfigurations[audioClip], out storeId);
        }
        else
        {
            LogIt.Warn("AudioManager", "Couldn't find configuration for " + audioClip.name + " AudioClip. Setting to default.");
            return PlaySoundEffect(audioClip, 1.0f, false, out storeId);
        }
    }

    public bool PlaySoundEffect(AudioClip audioClip)
    {
        int storeId;
        return PlaySoundEffect(audioClip, out storeId);
    }
    public bool PlaySoundEffect(AudioClip audioClip, float volume)
    {
        int storeId;
        return PlaySoundEffect(audioClip, volume, false, out storeId);
    }
    /// <summary>
    /// For a configured clip, copies stopBgm, isSting and channel into a fresh object and overrides
    /// only volume and loop, so the stored entry is unchanged. For an unknown clip, a new default
    /// config is added to the dictionary and then given these volume and loop values.
    /// </summary>
    public bool PlaySoundEffect(AudioClip audioClip, float volume, bool looping, out int storeId)
    {
        AudioClipConfiguration config;
        if (audioClipConfigurations.ContainsKey(audioClip))
        {
            var stored = audioClipConfigurations[audioClip];
            config = new AudioClipConfiguration();
            config.stopBgm = stored.stopBgm;
            config.isSting = stored.isSting;
            config.channel = stored.channel;
        }
        else
        {
            config = new AudioClipConfiguration();
            audioClipConfigurations.Add(audioClip, config);
        }

        config.volume = volume;
        config.loop = looping;

        return PlaySoundEffect(audioClip, config, out storeId);
    }

    /// <summary>
    /// Returns false with id -1 if the clip already started this frame. Otherwise it registers a
    /// pooled source under a new id and plays it. Example: config volume 0.5, sfxVolume 0.8 and
    /// channel multiplier 0.5 give 0.2.
    /// </summary>
    public bool PlaySoundEffect(AudioClip audioClip, AudioClipConfiguration config, out int storeId)
    {
        if (soundEffectsLastPlayed.ContainsKey(audioClip) && soundEffectsLastPlayed[audioClip] == Time.frameCount)
        {
            storeId = -1;
            return false;
        }

        if (soundEffectsLastPlayed.ContainsKey(audioClip))
        {
            soundEffectsLastPlayed[audioClip] = Time.frameCount;
        }
        else
        {
            soundEffectsLastPlayed.Add(audioClip, Time.frameCount);
        }

        var cahnnel = config.channel;
        var channelVolume = (channelVolumes == null || !channelVolumes.ContainsKey(cahnnel) ? 1f : channelVolumes[cahnnel]);
        var source = audioSourcePool.GetInstance();
        source.clip = audioClip;
        source.volume = config.volume * this.sfxVolume * channelVolume;
        source.loop = config.loop;
        storeId = GetId();
        soundEffects.Add(storeId, source);
        source.Play();
        if (config.stopBgm)
        {
            // Clips flagged stopBgm fade the current music out over one second.
            this.StopBackgroundMusic(1f);
        }

        if (config.isSting)
        {
            // Once the source is registered here, the next Update sees the sting state change and
            // ducks the music.
            stingsPlaying.Add(source);
        }
        return true;
    }

    /// <summary>
    /// Only stops playback; the entry stays in soundEffects until the recycle pass finds it not
    /// playing and pools it.
    /// </summary>
    public void StopSoundEffect(int id)
    {
        if (!soundEffects.ContainsKey(id)) return;
        AudioSource source = soundEffects[id];
        source.Stop();
    }

    public void SetSoundEffectsVolume(float volume)
    {
        this.sfxVolume = volume;
        // Applies the new clamped volume to effects that are already tracked, not just to future
        // ones.
        RefreshSfxVolume();
    }

    public void PlayBackgroundMusic(AudioClip audioClip)
    {
        // Matches by clip name, so a different clip object with the same name as the current music
        // does not restart it.
        if (activeBgm != null && activeBgm.clip.name == audioClip.name) return;
        this.PlayBackgroundMusic(audioClip, 1f);
    }

    public void PlayBackgroundMusic(AudioClip audioClip, float volume)
    {
        var config = new AudioClipConfiguration();
        config.volume = volume;
        PlayBackgroundMusic(audioClip, config);
    }

    /// <summary>
    /// With no active music, the new source fades in at once. Otherwise any pending fade-in is
    /// cancelled, the new source starts after a one-second delay, and the old one fades out over
    /// one second. activeBgm points to the new source immediately, even before it is audible.
    /// </summary>
    private void PlayBackgroundMusic(AudioClip audioClip, AudioClipConfiguration config)
    {
        if (activeBgm != null && activeBgm.clip == audioClip) return;

        AudioSource source = audioSourcePool.GetInstance();
        source.clip = audioClip;
        source.loop = true;

        if (activeBgm == null) // no bgm playing
        {
            fadeInCoroutine = StartCoroutine(StartBackgroundMusic(source, false, config));
        }
        else
        {
            if (fadeInCoroutine != null)
            {
                StopCoroutine(fadeInCoroutine);
            }

            fadeInCoroutine = StartCoroutine(StartBackgroundMusic(source, true, config));
            stoppingBgms.Add(activeBgm);
            StartCoroutine(StopBackgroundMusic(activeBgm, 1f));
        }
        activeBgm = source;
        activeBgmConfigVolume = config != null ? config.volume : 1f;
    }

    /// <summary>
    /// Cancels any fade-in in progress, then hands the current source to the fade-out coroutine,
    /// leaving no active music.
    /// </summary>
    public void StopBackgroundMusic(float fadeDuration = 1f)
    {
        if (activeBgm == null)
        {
            return;
        }

        if (fadeInCoroutine != null)
        {
            StopCoroutine(fadeInCoroutine);
        }

        //stop previous one & move activeBgm to stoppingBgms
        stoppingBgms.Add(activeBgm);
        StartCoroutine(StopBackgroundMusic(activeBgm, fadeDuration));
        activeBgm = null;
    }

    public void SetBackgroundMusicVolume(float volume)
    {
        try
        {
            this.bgmVolume = volume;
            // While a fade-in runs, only the stored value changes; StartBackgroundMusic reads
            // bgmVolume every frame and picks it up. Example: config 0.5 and volume 0.6 with no
            // sting give 0.3.
            if (!bgmTransitioningIn && activeBgm != null && activeBgm.gameObject != null) activeBgm.volume = activeBgmConfigVolume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1f);
        }
        catch (Exception ex)
        {
            LogIt.Error(this, "SetBackgroundMusicVolume got exception " + ex + ": " + ex.Message);
        }
    }

    public bool IsSoundEffectPlaying(int id)
    {
        return (soundEffects.ContainsKey(id) ? soundEffects[id].isPlaying : false);
    }

    void Awake()
    {
        // Keeps the first registered manager and destroys the GameObject of any later one.
        if (s_instance != null)
        {
            Object.Destroy(gameObject);
            return;
        }
        else
        {
            s_instance = this;
        }
    }

    void Start()
    {
        // The manager survives scene loads, so pooled sources and playing music carry over.
        Object.DontDestroyOnLoad(gameObject);
        StartCoroutine(RecycleLoop());
    }

    /// <summary>
    /// Ids are collected first and removed afterwards, because the dictionary cannot change while
    /// it is being enumerated. Looping effects keep playing and so are never recycled until they
    /// are stopped.
    /// </summary>
    void RecycleFinishedSound()
    {
        List<int> soundsNeedToRecycle = new List<int>();
        foreach (KeyValuePair<int, AudioSource> entry in soundEffects)
        {
            int id = entry.Key;
            AudioSource soundEffect = entry.Value;
            if (!soundEffect.isPlaying)
            {
                soundsNeedToRecycle.Add(id);
            }
        }
        foreach (int id in soundsNeedToRecycle)
        {
            audioSourcePool.Pool(soundEffects[id]);
            soundEffects.Remove(id);
        }

        //stoppingBgm recycle
        List<AudioSource> stoppingBgmRecycled = new List<AudioSource>();
        foreach (AudioSource bgm in stoppingBgms)
        {
            if (!bgm.isPlaying)
            {
                stoppingBgmRecycled.Add(bgm);
            }
        }
        foreach (AudioSource bgm in stoppingBgmRecycled)
        {
            stoppingBgms.Remove(bgm);
            audioSourcePool.Pool(bgm);
        }

        
    }

    IEnumerator RecycleLoop()
    {
        while (true)
        {
            // Runs the cleanup once per second for the component's whole lifetime.
            yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1f));
            RecycleFinishedSound();
        }
    }

    /// <summary>
    /// Fades linearly from the current volume with unscaledDeltaTime, so it still progresses when
    /// Time.timeScale is 0. Example: volume 0.6 over 1 second drops about 0.01 per frame at 60 fps.
    /// A source already at 0 stops at once.
    /// </summary>
    IEnumerator StopBackgroundMusic(AudioSource audioSource, float fadeDuration = 1.0f)
    {
        float speed = audioSource.volume / fadeDuration;
        while (audioSource.volume > 0)
        {
            yield return null;
            audioSource.volume -= speed * Time.unscaledDeltaTime;
        }
        audioSource.Stop();
    }

    /// <summary>
    /// A null config is logged, and the fade-in then uses volume 1.
    /// </summary>
    IEnumerator StartBackgroundMusic(AudioSource audioSource, bool hasDelay, AudioClipConfiguration config)
    {
        if (config == null)
        {
            LogIt.Error(this, "null config");
        }

        bgmTransitioningIn = true;

        if (hasDelay)
        {
            yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1f));
        }

        // Starts silent so the loop below can fade it up from zero.
        audioSource.volume = 0;
        audioSource.Play();

        var fadeDuration = 1f;
        
        var volume = config != null ? config.volume : 1f;
        var targetVolume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1f);

        while (audioSource.volume < targetVolume)
        {
            yield return null;

            // The target is recomputed every frame, so bgmVolume or sting changes during the fade
            // are tracked. Example: config 1 and bgmVolume 0.5 give a 0.5 target, reached in about
            // 1 second.
            targetVolume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1f);
            var speed = targetVolume / fadeDuration;
            audioSource.volume += speed * Time.unscaledDeltaTime;
        }

        // Sets the exact target, because the last step can overshoot it.
        audioSource.volume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1f);
        bgmTransitioningIn = false;

    }

    /// <summary>
    /// Null until the first SetChannelVolume call. Values are stored unclamped, and they scale only
    /// effects whose config names that channel.
    /// </summary>
    private Dictionary<int,float> channelVolumes;
    public void SetChannelVolume(int channel, float volume)
    {
        if (this.channelVolumes == null)
        {
            this.channelVolumes = new Dictionary<int,float>();
        }

        if (this.channelVolumes.ContainsKey(channel))
        {
            this.channelVolumes[channel] = volume;
        }
        else
        {
            this.channelVolumes.Add(channel, volume);
        }

        RefreshSfxVolume();
    }

    /// <summary>
    /// Recomputes each tracked effect from its clip's stored config. Effects whose clip has no
    /// stored config keep their current volume, and a volume passed directly to PlaySoundEffect is
    /// replaced by the stored one.
    /// </summary>
    void RefreshSfxVolume()
    {
        // this will not apply to BGM as they dont have channels (or channel 0)
        foreach (var soundEffect in soundEffects)
        {
            var sfx = soundEffect.Value;

            if (sfx == null || sfx.clip == null)
            {
                LogIt.Error(this, "null audioSource or clip");
                continue;
            }

            AudioClipConfiguration config;
            if (audioClipConfigurations == null || !audioClipConfigurations.TryGetValue(sfx.clip, out config))
            {
                continue;
            }

            if (config == null)
            {
                continue;
            }

            var channel = config.channel;
            var channelVolume = (channelVolumes == null || !channelVolumes.ContainsKey(channel) ? 1f : channelVolumes[channel]);

            sfx.volume = config.volume * this.sfxVolume * channelVolume;
        }
    }

    // returns null if nothing is playing
    public AudioClip GetActiveBackgroundMusic()
    {
        if( this.activeBgm != null)
        {
            return this.activeBgm.clip;
        }

        return null;
    }
}
