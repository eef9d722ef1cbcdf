/*
 * At Start, finds the local path of the configured music file. If there is one, it loads the clip
 * through ContentDownloadManager and plays it as background music.
 */
using QuameVio.ServerService;
using UnityEngine;

public class PlayMusicFromCdnOnStart : MonoBehaviour
{
    [SerializeField]
    private string m_musicFilenameWithExtension;

    void Start()
    {
        if (string.IsNullOrEmpty(m_musicFilenameWithExtension))
        {
            return;
        }

        var localPath = DownloadManager.Instance.GetLocalPath(m_musicFilenameWithExtension);
        // Nothing is requested when no local path comes back.
        if (!string.IsNullOrEmpty(localPath))
        {
            ContentDownloadManager.GetAudioClip(m_musicFilenameWithExtension, HandleMusicCallback);
        }
    }

    private void HandleMusicCallback(AudioClip music)
    {
        // Uses Unity's object truth test, so a null clip is skipped.
        if (music)
        {
            AudioManager.instance.PlayBackgroundMusic(music);
        }
    }
}
