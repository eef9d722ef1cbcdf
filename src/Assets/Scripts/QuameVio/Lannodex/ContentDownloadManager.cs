// Turns downloaded CDN files into usable assets: mp3 music into AudioClips, png/jpg images into Sprites.
// The callback receives null when the file cannot be had.
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.ServerService
{
    public static class ContentDownloadManager
    {
        /// <summary>
        /// Asks DownloadManager for the file's local path. On failure it logs and calls back with
        /// null at once; otherwise the callback comes later, after the file has been read.
        /// </summary>
        public static void GetAudioClip(string filenameWithExtension, Action<AudioClip> callback)
        {
            DownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(filenameWithExtension, result =>
            {
                if (!result.Success || string.IsNullOrEmpty(result.LocalPath))
                {
                    LogIt.Error(nameof(ContentDownloadManager), "Cannot get audio clip " + filenameWithExtension + ": " + result.Error);
                    callback(null);
                    return;
                }

                // A static class cannot start coroutines, so the read runs on
                // PriorityDownloadManager's instance.
                PriorityDownloadManager.Instance.StartCoroutine(LoadAudioClipRoutine(filenameWithExtension, result.LocalPath, callback));
            }));
        }

        public static void GetSprite(string filenameWithExtension, Action<Sprite> callback)
        {
            DownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(filenameWithExtension, result =>
            {
                if (!result.Success || string.IsNullOrEmpty(result.LocalPath))
                {
                    LogIt.Error(nameof(ContentDownloadManager), "Cannot get sprite " + filenameWithExtension + ": " + result.Error);
                    callback(null);
                    return;
                }

                PriorityDownloadManager.Instance.StartCoroutine(LoadSpriteRoutine(filenameWithExtension, result.LocalPath, callback));
            }));
        }

        private static IEnumerator LoadAudioClipRoutine(string filename, string localPath, Action<AudioClip> callback)
        {
            WWW request = new WWW("file://" + localPath);
            yield return request;

            AudioClip clip = null;
            if (string.IsNullOrEmpty(request.error))
            {
                // A 2D, streamed clip decoded as MPEG, the files being mp3.
                clip = request.GetAudioClip(false, true, AudioType.MPEG);
                clip.name = filename;
            }
            else
            {
                LogIt.Error(nameof(ContentDownloadManager), "Cannot read " + localPath + ": " + request.error);
            }
            // The callback gets null when the read failed and is called after the request is
            // disposed.
            request.Dispose();

            callback(clip);
        }

        private static IEnumerator LoadSpriteRoutine(string filename, string localPath, Action<Sprite> callback)
        {
            WWW request = new WWW("file://" + localPath);
            yield return request;

            Sprite sprite = null;
            if (string.IsNullOrEmpty(request.error))
            {
                // A non-readable texture stays on the GPU without a CPU copy, so its pixels cannot
                // be read from script.
                Texture2D texture = request.textureNonReadable;
                texture.name = filename;
                // The sprite covers the whole texture with its pivot at the centre.
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                LogIt.Error(nameof(ContentDownloadManager), "Cannot read " + localPath + ": " + request.error);
            }
            request.Dispose();

            callback(sprite);
        }
    }
}
