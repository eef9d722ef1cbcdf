/*
 * Caps the level count from GameConstants.GetMaxLevel at the number bundled with the client, then
 * raises it to the publish floor, so the result is always between 770 and 850.
 */
using UnityEngine;

public static class MaxPlayableLevel
{
	public const int MaxLevelNumberIncludedWithClient = 850;

	public const int LevelsUnlockedOnPublish = 770;

	public static int MaxLevelNumber
	{
		get
		{
			int maxLevelFromSwrve = GameConstants.GetMaxLevel();
			LogIt.Log("MaxPlayableLevel", "maxLevelFromSwrve: " + maxLevelFromSwrve);
			int maxLevel = Mathf.Min(MaxLevelNumberIncludedWithClient, maxLevelFromSwrve);
			// For example, a reported 900 yields 850, while a reported 700 yields 700 here and is
			// then raised to 770.
			if (maxLevel < LevelsUnlockedOnPublish)
			{
				LogIt.Warn("MaxPlayableLevel", "maxLevel " + maxLevel + " is expected to be higher than " + LevelsUnlockedOnPublish);
				maxLevel = LevelsUnlockedOnPublish;
			}
			return maxLevel;
		}
	}
}
