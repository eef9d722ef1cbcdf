/*
 * Holds a serialized list of challenge definitions in a ScriptableObject and hands out only the
 * ones the running app may use. GetChallengeInfo and GetChallenges both filter through IsEligible,
 * which rejects challenges with a non-positive crown count and compares the app version with each
 * challenge's MinVersion. SaveToJson and LoadFromJson round-trip the whole object through
 * JsonUtility. GenerateTests replaces the list with a run of 20-minute test challenges, one
 * starting every 25 minutes for 30 days.
 */
namespace QuameVio.Lannodex
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using QuameVio.BubbleShooter;


	/// <summary>
	/// All the challenges with start/end and sprites.
	/// </summary>
	public class ChallengeModeDatabase : ScriptableObject
	{


		/// <summary>
		/// Can be null after deserialization, so readers check it, and GenerateTests recreates it
		/// before clearing.
		/// </summary>
		[SerializeField]
		List<ChallengeModeData> data = new List<ChallengeModeData>();


		static bool stopLogSpam;


		/// <summary>
		/// Does the challenge's MinVersion value allow it to work on the current 
		/// app version?
		/// </summary>
		bool IsEligible(ChallengeModeData challenge)
		{
			if(challenge == null) {
				LogIt.Error(this, "null challenge");
				return false;
			}

			// A challenge needs at least one crown slot; zero or negative counts make it
			// ineligible rather than throwing later.
			if(challenge.numberOfPlayersToGetCrown <= 0) {
				LogIt.Error(this, "Challenge ID " + challenge.ID + " has numberOfPlayersToGetCrown set to " + 
					challenge.numberOfPlayersToGetCrown);
				return false;
			}

			// An empty version falls back to 0.0.0, so any challenge with a non-blank MinVersion
			// above 0.0.0 becomes ineligible.
			string appVersionString = UnityEngine.Application.version.Trim();
			if(String.IsNullOrEmpty(appVersionString)) {
				LogIt.Error(this, "Unexpected appVersionString " + appVersionString);
				appVersionString = "0.0.0";
			}

			Version appVersion;
			try {
				// System.Version needs two to four numeric parts: "1.3" parses, but "1.3-beta"
				// throws and also falls back to 0.0.0.
				appVersion = new Version(appVersionString);
			} catch(Exception ex) {
				LogIt.Error(this, "Unable to parse appVersionString " + appVersionString + ". Received " + 
					ex + ": " + ex.Message);
				appVersion = new Version(0, 0, 0);
			}

			string challengeMinVersionString = challenge.MinVersion;
			// Checked after the app version is parsed, so a bad app version is still logged even
			// for challenges with no minimum.
			if(String.IsNullOrEmpty(challengeMinVersionString)) {
				// Definition of the MinVersion field is "blank means no minimum"
				return true;
			}

			Version challengeMinVersion;
			try {
				challengeMinVersion = new Version(challengeMinVersionString);
			} catch(Exception ex) {
				LogIt.Error(this, "Unable to parse challengeMinVersionString. Received " + ex + ": " + ex.Message);
				return false;
			}

			// Unset Version parts count as -1, so app "1.3.0" passes MinVersion "1.3", while app
			// "1.3" fails MinVersion "1.3.0".
			return appVersion >= challengeMinVersion;
		}

		public ChallengeModeData GetChallengeInfo(string challengeId)
		{
			if(data == null || data.Count <= 0) {
				Debug.LogWarning("ChallengeModeDatabase doesn't seem to have any Challenge infos.");
				return null;
			}

			for(int i = 0; i < data.Count; i++) {
				// Returns the first entry that matches the ID and is eligible, so an ineligible
				// entry is skipped and a later entry with the same ID can still be returned.
				if(data[i].ID == challengeId && IsEligible(data[i])) {
					return data[i];
				}
			}

			Debug.LogWarning("Cannot find Challenge info for " + challengeId);
			return null;

		}


		public void SaveToJson(string filename)
		{
			var json = JsonUtility.ToJson(this);
			// ".json" is appended here but not in LoadFromJson, so SaveToJson("ChallengeList")
			// writes the file that TestLoadFromJson reads.
			File.WriteAllText(filename + ".json", json);
		}

		public void LoadFromJson(string filename)
		{
			var json = File.ReadAllText(filename);
			// Overwrites the serialized fields of this existing asset in place, replacing the data
			// list with the file's contents.
			JsonUtility.FromJsonOverwrite(json, this);
		}

		[ContextMenu("Test Challenge Mode JSON Load")]
		public void TestLoadFromJson()
		{
			LoadFromJson("ChallengeList.json");
		}

		public List<ChallengeModeData> GetChallenges()
		{
			var eligibleChallenges = new List<ChallengeModeData>();

			if(data == null) {
				LogIt.Error(this, "Unexpected null data");
				return eligibleChallenges;
			}

			// Builds a new list on each call, skipping null entries and ineligible challenges, so
			// callers may change it freely.
			for(var i = 0; i < data.Count; i++) {
				if(data[i] == null) {
					LogIt.Error(this, "Came across a null data[n].");
					continue;
				}

				if(IsEligible(data[i])) {
					eligibleChallenges.Add(data[i]);
				}
			}

			return eligibleChallenges;
		}

		public void GenerateTests()
		{
			LogIt.Warn(this, "Need to add support for testing all challenge types. Currently only tests one kind of challenge.");

			if(data == null) {
				data = new List<ChallengeModeData>();
			}
			data.Clear();

			DateTimeOffset dateTimeLastLaunch = DateTimeOffset.Now + new TimeSpan(30, 0, 0, 0);
			DateTimeOffset dateTimeFirstLaunch = DateTimeOffset.Now;
			TimeSpan challengeDuration = new TimeSpan(0, 20, 0);
			TimeSpan betweenChallengeDuration = new TimeSpan(0, 5, 0);
			TimeSpan periodSpan = challengeDuration + betweenChallengeDuration;
			// 30 days is 43,200 minutes, and 43,200 / 25 gives about 1728 periods. Both ends come
			// from separate reads of Now, so the integer division may land one lower.
			long periodsPerDayFor30Days = (dateTimeLastLaunch - dateTimeFirstLaunch).Ticks / periodSpan.Ticks;

			LogIt.Log(this, "Generating " + periodsPerDayFor30Days + " challenges.");

			for(System.Int64 i = 0; i < periodsPerDayFor30Days; i++)
			{
				ChallengeModeData challengeOfTheDay = new ChallengeModeData();

				// The ID holds the start time, formatted with the current culture, so each
				// generated ID is unique within one run.
				challengeOfTheDay.ID = "Test " + dateTimeFirstLaunch;
				// With this minimum, the test challenges pass IsEligible only on app versions 1.3
				// or later.
				challengeOfTheDay.MinVersion = "1.3";
				challengeOfTheDay.blurbId = "HeftysChallenge_PopBlueBubbles";

				if(challengeOfTheDay.color == null) {
					challengeOfTheDay.color = new List<BubbleColorMask>();
				}
				challengeOfTheDay.color.Clear();
				challengeOfTheDay.color.Add(BubbleColorMask.Blue);

				challengeOfTheDay.drawer = false;

				DateTimeOffset dateTimeEndOfChallenge = dateTimeFirstLaunch + challengeDuration;
				// The string and parsed forms of the end time are both set from the same UTC
				// value, using an invariant culture pattern.
				challengeOfTheDay.endDateTime = (dateTimeEndOfChallenge.UtcDateTime).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
				challengeOfTheDay.missionType = PapaMissionType.PopBubbles;
				challengeOfTheDay.numberOfPlayersToGetCrown = 100;
				challengeOfTheDay.parsedEndTime = dateTimeEndOfChallenge.UtcDateTime;
				challengeOfTheDay.parsedStartTime= dateTimeFirstLaunch.UtcDateTime;
				challengeOfTheDay.startDateTime = (dateTimeFirstLaunch.UtcDateTime).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);

				challengeOfTheDay.rewards = new List<ChallengeModeData.RewardDataForCrowns>();
				// A single reward tier covering positions 1 to 100, the same range as
				// numberOfPlayersToGetCrown.
				var goldMedal = new ChallengeModeData.RewardDataForCrowns
				{
					from = 1,
					to = 100,

					amount = 1 
				};

				challengeOfTheDay.rewards.Add(goldMedal);

				data.Add(challengeOfTheDay);

				// Moving the start forward by 25 minutes leaves a 5-minute gap after each
				// 20-minute challenge, so no two windows overlap.
				dateTimeFirstLaunch += challengeDuration + betweenChallengeDuration;
			}
		}

	}
}
