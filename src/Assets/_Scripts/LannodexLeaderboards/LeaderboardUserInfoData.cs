/*
 * Holds one leaderboard entry (Facebook id, name, rank and level) and stores or reads a single
 * such entry in PlayerPrefs under fixed keys. A separate integer pref holds 1 or 0 as a flag,
 * which can be read with PrefSetForSceneChange.
 */
using UnityEngine;

public struct LeaderboardUserInfoData
{
	private const string FACEBOOK_ID_PREF = "Pref_FacebookFriendsID";
	private const string FACEBOOK_NAME_PREF = "Pref_FacebookFriendsName";
	private const string FACEBOOK_RANK_PREF = "Pref_FacebookFriendsRank";
	private const string FACEBOOK_LEVEL_PREF = "Pref_FacebookFriendsLevel";

	private const string COLLECTION_OPEN_LEADERBOARDS_PREF = "CollectionOpenLoaderboardsPref";

	public string FacebookId { get; private set; }

	public string FbUserName { get; private set; }

	public int Rank { get; private set; }

	public int Level { get; private set; }

	public static LeaderboardUserInfoData GetInstance(string faceBookId, string fbUserName, int rank, int level)
	{
		// The setters are private, so outside code fills the properties through this factory or
		// LoadDataFromPref.
		return new LeaderboardUserInfoData
		{
			FacebookId = faceBookId,
			FbUserName = fbUserName,
			Rank = rank,
			Level = level
		};
	}

	public static void SaveDataToPref(LeaderboardUserInfoData playerInfo)
	{
		PlayerPrefs.SetString(FACEBOOK_ID_PREF, playerInfo.FacebookId);
		PlayerPrefs.SetString(FACEBOOK_NAME_PREF, playerInfo.FbUserName);
		PlayerPrefs.SetInt(FACEBOOK_RANK_PREF, playerInfo.Rank);
		PlayerPrefs.SetInt(FACEBOOK_LEVEL_PREF, playerInfo.Level);
	}

	public static LeaderboardUserInfoData LoadDataFromPref()
	{
		// Missing keys give empty strings and zeros, so an entry that was never saved loads with
		// rank 0 and level 0.
		return new LeaderboardUserInfoData
		{
			FacebookId = PlayerPrefs.GetString(FACEBOOK_ID_PREF, string.Empty),
			FbUserName = PlayerPrefs.GetString(FACEBOOK_NAME_PREF, string.Empty),
			Rank = PlayerPrefs.GetInt(FACEBOOK_RANK_PREF, 0),
			Level = PlayerPrefs.GetInt(FACEBOOK_LEVEL_PREF, 0)
		};
	}

	public static void SavePrefForSceneChange()
	{
		PlayerPrefs.SetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 1);
	}

	public static void ClearPrefForSceneChange()
	{
		PlayerPrefs.SetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 0);
	}

	public static bool PrefSetForSceneChange()
	{
		int value = PlayerPrefs.GetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 0);

		// Only exactly 1 counts as set; 0, a missing key or any other value returns false.
		if (value == 1)
		{
			return true;
		}

		return false;
	}
}
