/*
 * Stores the player's age in PlayerPrefs and answers age checks from it. With no stored age the
 * default of -1 makes underThirteen true; a stored 13 reads as thirteen-or-over.
 */
using UnityEngine;

public static class CoppaCompliance
{

	private const string playerPrefsAgeKey = "AgeGateKey";

	public static bool ageSet { get { return PlayerPrefs.HasKey(playerPrefsAgeKey); } }

	public static bool underThirteen { get { 
			int value = PlayerPrefs.GetInt( playerPrefsAgeKey, -1 );
			return value < 13;
		} }

	public static bool thirteenOrOver { get { return !underThirteen; } }

	public static void SetAge(int age)
	{
		// Setting the age again logs an error but still overwrites it and reports it to analytics.
		if(PlayerPrefs.HasKey(playerPrefsAgeKey))
		{
			LogIt.Error("CoppaCompliance", "Why are we setting age twice?");
		}
		PlayerPrefs.SetInt(playerPrefsAgeKey, age);
		Sony.Analytics.SetUserAge(age);
	}


}
