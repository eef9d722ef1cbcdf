/*
 * Creates a persistent manager at startup that loads the bundled event database from Resources,
 * then asks the download manager for a remote copy of its JSON. A successful download is loaded
 * into that same database object. Until then GetCurrentEvent, which looks up the current UTC time
 * for the cohort named by a game constant, uses the bundled data. Failed downloads are retried.
 */
using UnityEngine;
using System;
using System.IO;

using QuameVio;
using QuameVio.ServerService;

public class UnlimitedHeartsEventManager : MonoBehaviour 
{
	private const string jsonFileName = "UnlimitedHeartsEventDatabase.json";
	private const string databaseFilePath = "UnlimitedHeartsEventDatabase";
	
	/// <summary>
	/// Counts retries after the first failure: with 5, up to six requests are made in all.
	/// </summary>
	private const int fetchRemoteDataMaxRetries = 5;
	
	private static UnlimitedHeartsEventManager s_instance;	
	private static UnlimitedHeartsEventDatabase s_unlimitedHeartsEventDatabase = null;
	public static bool hasFetchedRemoteData { get; private set;}
	private static int s_retryCount = 0;
	private static bool s_stoppedFetchingRemoteData = false;

	public static UnlimitedHeartsEventData GetCurrentEvent()
	{
		DateTime dateTimeNow = DateTimeOffset.UtcNow.UtcDateTime;		
		string cohortGroup = string.Empty;
		cohortGroup = GameConstants.GetString("UNLIMITED_HEARTS_EVENT_GROUP");		
		// Returns null when no window in the cohort contains now; CreateInstance must have run
		// first.
		return s_unlimitedHeartsEventDatabase.GetEventByDate(dateTimeNow,cohortGroup);
	}
	
	void FetchRemoteData()
	{
		var downloadManager = PriorityDownloadManager.Instance;
		downloadManager.GetLocalPathAsync(new DownloadRequest(jsonFileName, HandleDownloadCallback));
	}
	
	void HandleDownloadCallback(CdnResult cdnResult)
	{
		if(cdnResult.Success)
		{
			if(!String.IsNullOrEmpty(cdnResult.LocalPath) && System.IO.File.Exists(cdnResult.LocalPath))
			{
				bool success = false;
				try
				{
					s_unlimitedHeartsEventDatabase.LoadFromJsonFile(cdnResult.LocalPath);	
					success = true;
				}
				catch 
				{
					LogIt.Error(this,"There was a problem parsing " + jsonFileName);
					success = false;
				}
				finally
				{	
					if(success)
					{
						hasFetchedRemoteData = true;
					}
					// Any completed download, parsed or not, ends further fetching; only a
					// successful parse sets hasFetchedRemoteData.
					s_stoppedFetchingRemoteData = true;
				}				
			}
			else
			{
				LogIt.Error(this,"Something went wrong!");
				s_stoppedFetchingRemoteData = true;
			}
		}
		else
		{
			s_retryCount++;
			
			if(!hasFetchedRemoteData && s_retryCount <= fetchRemoteDataMaxRetries && !s_stoppedFetchingRemoteData)
			{
				FetchRemoteData();
			}
		} 

	}
	
	[RuntimeInitializeOnLoadMethodAttribute]
	static void CreateInstance()
	{
		var go = new GameObject("UnlimitedHeartsEventManager");
		s_instance = go.AddComponent<UnlimitedHeartsEventManager>();		
		GameObject.DontDestroyOnLoad(go);
		
		Init();
	}
	
	static void Init()
	{
		s_unlimitedHeartsEventDatabase = Resources.Load<UnlimitedHeartsEventDatabase>(databaseFilePath);
		s_instance.FetchRemoteData();
	}
}
