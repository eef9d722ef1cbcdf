/*
 * Stores seasonal events grouped into named cohorts and looks them up by cohort name and event ID,
 * with a missing event falling back to the "CONTROL" cohort. The data round-trips through
 * encrypted JsonUtility text. After each load, the string start and end times are parsed into
 * DateTime fields, so the load has to finish before those fields are read. GenerateTests replaces
 * every cohort with generated back-to-back test events. Lookups scan the cohort list in order, so
 * the first cohort with a given name is the one used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SeasonalEventDatabase : ScriptableObject
    {
        public List<SeasonalEventCohort> cohorts = new List<SeasonalEventCohort>();


        /// <summary>
        /// Returns the matched cohort's own list object rather than a copy, so changes the caller
        /// makes show up in the database. Every failure path returns a new empty list instead of
        /// null.
        /// </summary>
        public List<SeasonalEventData> GetSeasonalEventsForCohort(string cohortName)
        {
            if (string.IsNullOrEmpty(cohortName))
            {
                LogIt.Error(this, "Cannot GetSeasonalEventsForCohort for a missing cohortName");
                return new List<SeasonalEventData>();
            }

            if (cohorts == null || cohorts.Count <= 0)
            {
                Debug.LogWarning("SeasonalEventDatabase doesn't seem to have any Cohorts.");
                return new List<SeasonalEventData>();
            }

            for (int cohortIndex = 0; cohortIndex < cohorts.Count; ++cohortIndex)
            {
                if (cohorts[cohortIndex].name == cohortName)
                {
                    return cohorts[cohortIndex].seasonalEvents;
                }
            }

            LogIt.Error(this, "Could not find cohortName " + cohortName);
            return new List<SeasonalEventData>();
        }


        /// <summary>
        /// Only the first cohort whose name matches is searched, because both branches inside the
        /// loop return. A miss in a non-CONTROL cohort retries once with "CONTROL". That retry
        /// cannot recurse further, because a miss in CONTROL returns null. If no cohort has the
        /// requested name, the loop ends without trying CONTROL.
        /// </summary>
        public SeasonalEventData GetSeasonalEventInfo(string seasonalEventId, string cohortName = "CONTROL")
        {
            if (string.IsNullOrEmpty(seasonalEventId))
            {
                LogIt.Error(this, "Cannot GetSeasonalEventInfo of a missing seasonalEventId");
                return null;
            }

            if (string.IsNullOrEmpty(cohortName))
            {
                LogIt.Error(this, "Missing cohortName.");
                // An empty or null cohort name is treated as a request for the default cohort
                // rather than a failure.
                cohortName = "CONTROL";
            }

            if (cohorts == null || cohorts.Count <= 0)
            {
                Debug.LogWarning("SeasonalEventDatabase doesn't seem to have any Cohorts.");
                return null;
            }

            for (int cohortIndex = 0; cohortIndex < cohorts.Count; ++cohortIndex)
            {
                if (cohorts[cohortIndex].name != cohortName) continue;

                SeasonalEventData data = cohorts[cohortIndex].GetSeasonalEventInfo(seasonalEventId);
                if (data == null)
                {
                    string ids = GetIdsString(cohorts[cohortIndex]);
                    LogIt.Error(this, "Could not find sData for seasonalEventId " + seasonalEventId + " and cohortName " + cohortName + ". ids: " + ids);

                    // If we couldn't find the one specified, try to fallback to the CONTROL cohort.
                    if (cohortName != "CONTROL")
                    {
                        return GetSeasonalEventInfo(seasonalEventId, "CONTROL");
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return data;
                }
            }

            LogIt.Error(this, Time.frameCount + " Cannot find Seasonal Event Info for " + seasonalEventId);
            return null;
        }

        
        /// <summary>
        /// Builds the ID list used only in the lookup error message: "null" for a missing cohort or
        /// list, "empty" for no events, otherwise IDs joined by ", " (IDs a, b and c give "a, b,
        /// c").
        /// </summary>
        private static string GetIdsString(SeasonalEventCohort cohort)
        {
            if (cohort == null || cohort.seasonalEvents == null)
            {
                return "null";
            }
            else if (cohort.seasonalEvents.Count <= 0)
            {
                return "empty";
            }
            else
            {
                string s = String.Empty;
                for (int i = 0; i < cohort.seasonalEvents.Count; ++i)
                {
                    s += cohort.seasonalEvents[i].ID;
                    if(i < cohort.seasonalEvents.Count - 1) s += ", ";
                }
                return s;
            }
        }


        /// <summary>
        /// ParseExact throws FormatException if a string does not match "MM-dd-yyyy HH:mm:ss"
        /// exactly. For example, "03-07-2024 09:05:00" parses, but "3-7-2024 9:05:00" throws. The
        /// results have an unspecified DateTimeKind.
        /// </summary>
        private void ParseDateTimesInData()
        {
            foreach (SeasonalEventCohort cohort in cohorts)
            {
                foreach (SeasonalEventData data in cohort.seasonalEvents)
                {
                    data.parsedStartTime = DateTime.ParseExact(data.startDateTime, "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    data.parsedEndTime = DateTime.ParseExact(data.endDateTime, "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
        }


        /// <summary>
        /// Appends ".json" to the given name, while LoadFromJson reads the name exactly as passed.
        /// A save to "events" must therefore be loaded from "events.json".
        /// </summary>
        public void SaveToJson(string filename)
        {
            string json = UnityEngine.JsonUtility.ToJson(this);
            json = Encryption.Encrypt(json);
            File.WriteAllText(filename + ".json", json);
        }


        public void LoadFromJson(string filename)
        {
            string json = File.ReadAllText(filename);
            json = Encryption.Decrypt(json);
            // FromJsonOverwrite fills the serialized fields of this existing asset in place. The
            // parse step after it rebuilds the DateTime fields from the loaded strings.
            UnityEngine.JsonUtility.FromJsonOverwrite(json, this);
            ParseDateTimesInData();
        }


        /// <summary>
        /// Builds four cohorts named CONTROL, A, B and C over the next 15 days. Each slot is the
        /// cohort's challenge length plus a 5-minute gap: 25, 15 and 35 minutes for CONTROL, A and
        /// B. Integer division gives at most 21600/25 = 864, 1440 and 617 events. The count can
        /// drop by one because the second Now read may be slightly later than the first. Cohort C
        /// gets an empty list.
        /// </summary>
        public void GenerateTests()
        {
            LogIt.Warn(this, "Need to add support for testing all challenge types. Currently only tests one kind of challenge.");
            if (cohorts == null) cohorts = new List<SeasonalEventCohort>();
            cohorts.Clear();

            for (int cohortIndex = 0; cohortIndex < 4; ++cohortIndex)
            {
                SeasonalEventCohort cohort = new SeasonalEventCohort();
                if (cohortIndex == 0) cohort.name = "CONTROL";
                else if (cohortIndex == 1) cohort.name = "A";
                else if (cohortIndex == 2) cohort.name = "B";
                else cohort.name = "C";
                cohort.seasonalEvents = new List<SeasonalEventData>();

                // Both times are read per cohort, so every cohort's schedule starts from about the
                // present rather than continuing from the previous cohort.
                DateTimeOffset timeToGenerateThrough = DateTimeOffset.Now + new TimeSpan(15, 0, 0, 0);
                DateTimeOffset currentGenerateTime = DateTimeOffset.Now;
                TimeSpan challengeTime = new TimeSpan(0, 20, 0);
                if (cohort.name == "A") challengeTime = new TimeSpan(0, 10, 0);
                if (cohort.name == "B") challengeTime = new TimeSpan(0, 30, 0);
                TimeSpan timeBetweenChallenges = new TimeSpan(0, 5, 0);
                TimeSpan timePerChallenge = challengeTime + timeBetweenChallenges;

                long timeSpanInTicks = (timeToGenerateThrough - currentGenerateTime).Ticks;
                long amountOfSeasonalEventsToGenerate = timeSpanInTicks / timePerChallenge.Ticks;
                LogIt.Log(this, "Generating " + amountOfSeasonalEventsToGenerate + " seasonal events.");
                if (cohort.name != "C")
                {
                    // Each event starts where the previous slot ended. With CONTROL's 20-minute
                    // challenge, events start at now, now+25m, now+50m, and so on.
                    for (int i = 0; i < amountOfSeasonalEventsToGenerate; ++i)
                    {
                        // The ID uses the local DateTimeOffset text, while the start and end
                        // strings use UTC in the format ParseExact expects. The int overload of
                        // Random.Range excludes its maximum, so amount is 10 to 19.
                        SeasonalEventData ces = new SeasonalEventData
                        {
                            ID = "Test " + currentGenerateTime,
                            headerLocID = "LevelsChallenge_Header",
                            secondaryChallengePopupImageId = "LevelChallenge_2.png",
                            mainChallengePopupImageId = "LevelChallenge_1.png",
                            objectiveIcon = "collectAll",
                            rewardIcon = "misteryBox",
                            blurbID = "Beatlevel",
                            missionType = PapaMissionType.WinLevels,
                            requiredLevel = 20,
                            amount = UnityEngine.Random.Range(10, 20),
                            basePayToWinCost = 2500,
                            rewardDataId = "LevelsChallengeReward_1",
                            startDateTime = currentGenerateTime.UtcDateTime.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                            parsedStartTime = currentGenerateTime.UtcDateTime,
                            endDateTime = (currentGenerateTime + challengeTime).UtcDateTime.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                            parsedEndTime = ((currentGenerateTime + challengeTime).UtcDateTime),
                            filesToDownload = new List<string> {"LevelChallenge_1.png", "LevelChallenge_2.png"},
                            mainChallengePopupImageIndex = 1
                        };
                        cohort.seasonalEvents.Add(ces);
                        currentGenerateTime += timePerChallenge;
                    }
                }
                cohorts.Add(cohort);
            }
        }


        /// <summary>
        /// Collects the event with this ID from every cohort, keyed by cohort name. If a cohort
        /// holds the ID twice, or two cohorts share a name, the later match overwrites the earlier
        /// one. Null cohorts are logged and skipped, so the other cohorts are still searched.
        /// </summary>
        public Dictionary<string, SeasonalEventData> GetSeasonalEventsFromAnyCohort(string seasonalEventId)
        {
            Dictionary<string, SeasonalEventData> seasonalEventsMatchingId = new Dictionary<string, SeasonalEventData>();

            if (string.IsNullOrEmpty(seasonalEventId))
            {
                LogIt.Error(this, "Cannot GetSeasonalEventsFromAnyCohort of a null or empty seasonalEventId");
                return seasonalEventsMatchingId;
            }

            for (int cohortCounter = 0; cohortCounter < cohorts.Count; ++cohortCounter)
            {
                SeasonalEventCohort cohort = cohorts[cohortCounter];
                if (cohort == null || cohort.seasonalEvents == null)
                {
                    LogIt.Error(this, "cohortIndex " + cohortCounter + " gave a null cohort or seasonalEvents");
                }
                else
                {
                    for (int ceCounter = 0; ceCounter < cohort.seasonalEvents.Count; ++ceCounter)
                    {
                        if (cohort.seasonalEvents[ceCounter].ID == seasonalEventId) // Success.
                        {
                            seasonalEventsMatchingId[cohort.name] = (cohort.seasonalEvents[ceCounter]);
                        }
                    }
                }
            }

            return seasonalEventsMatchingId;
        }
    }
}
