/*
 * Picks which music file fits a level, the collection scene or the minimap scene, and hands the
 * loaded clip to a callback. Each public method first asks the download manager singleton for a
 * local path. A null or empty path means the file is not available locally, and the callback gets
 * null at once. Otherwise ContentDownloadManager loads the clip by file name and delivers it to
 * the same callback. Level music is chosen first by game mode, then by the level's super type
 * string.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public static class GameMusicAudioClips
	{
		private const string BossMusicFileName = "Boss.mp3";
		private const string BrainyMusicFileName = "Brainy.mp3";
		private const string ClumsyMusicFileName = "Clumsy.mp3";
		private const string SmurfetteMusicFileName = "Smurfette.mp3";
		private const string HeftyMusicFileName = "Hefty.mp3";
		
		private const string CollectionMusicFileName = "CollectionMusic.mp3";


		/// <summary>
		/// Reads the singleton on each access rather than caching it.
		/// </summary>
		private static IDownloadManager DownloadManager
		{
			get { return ServerService.DownloadManager.Instance; }
		}
		
		public static void GetMusic(ILevelData lData, Action<AudioClip> musicReadyCallback)
		{
			string musicClipName = GetMusicClipFileName(lData);
			
			string path = DownloadManager.GetLocalPath(musicClipName);
			// The null result reaches the caller's callback synchronously, inside this call, so
			// callers must handle a null clip.
			if (string.IsNullOrEmpty(path))
			{
				musicReadyCallback(null);
			}
			else
			{
				ContentDownloadManager.GetAudioClip(musicClipName, musicReadyCallback);
			}
		}
		
		public static void GetMusicForCollectionScene(Action<AudioClip> musicReadyCallback)
		{
			string path = DownloadManager.GetLocalPath(CollectionMusicFileName);
			if (string.IsNullOrEmpty(path))
			{
				//Do not use  Resource.Load. while downloading. 
				musicReadyCallback(null);
			}
			else
			{
				ContentDownloadManager.GetAudioClip(CollectionMusicFileName, musicReadyCallback);
			}
		}
		
		public static void GetMusicForMinimapScene(Action<AudioClip> musicReadyCallback)
		{
			string path = DownloadManager.GetLocalPath(ClumsyMusicFileName); // intentional. We want clumsy music for minimap game.
			if (string.IsNullOrEmpty(path))
			{
				//Do not use, Resource.Load. while downloading. 
				musicReadyCallback(null);
			}
			else
			{
				ContentDownloadManager.GetAudioClip(ClumsyMusicFileName, musicReadyCallback);
			}
		}
		

		
		/// <summary>
		/// Boss game modes take precedence over the super type. For example, a boss level whose
		/// super type is "Bomb" still gets Boss.mp3.
		/// </summary>
		private static string GetMusicClipFileName(ILevelData lData)
		{

			if (lData == null)
			{
				LogIt.Error(nameof(GameMusicAudioClips), "Null lData");
				return SmurfetteMusicFileName;
			}
			
			if (lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString())
			{
				return BossMusicFileName;
			}

			// An empty super type or "None" means a regular level. "North" shares the same
			// Smurfette track.
			var superType = lData.LannodexData.SuperType;

			if (string.IsNullOrEmpty(superType) || superType == "None")
			{
				//No super lannodex (just reguler level) play smurfette music. 
				return SmurfetteMusicFileName;
			}
			else if (superType == "North")
			{
				return SmurfetteMusicFileName;
			}
			else if (superType == "Bomb")
			{
				return HeftyMusicFileName;
			}
			else if (superType == "Bounce")
			{
				return ClumsyMusicFileName;
			}
			else if (superType == "V Split")
			{
				return BrainyMusicFileName;
			}
			else
			{
				// An unrecognized super type is logged, but still yields a playable file name
				// rather than failing.
				LogIt.Error(nameof(GameMusicAudioClips), "superType "+superType+" not recognized");

				return SmurfetteMusicFileName;  
			}
        }
	}
}
