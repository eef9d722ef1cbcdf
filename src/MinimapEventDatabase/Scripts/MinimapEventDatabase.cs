/*
 * Keeps a serialized list of cohorts, each holding minimap events, and answers lookups against it
 * by cohort name. GetMinimapEventsForCohort returns a new list of that cohort's events, filtered
 * through MeetsVersionRequirement against the running app version. GetMinimapEventInfo returns a
 * single event by id and does no version check. SaveToJson serializes the cohorts and then
 * encrypts them. LoadFromJsonFile undoes this in reverse order and replaces the whole cohort list.
 */
using FullInspector;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuameVio.MinimapEvent
{
	public class MinimapEventDatabase : BaseScriptableObject
	{
		public List<MinimapEventCohort> cohorts = new List<MinimapEventCohort>();
		private static bool _stopLogSpam;
		
		/// <summary>
		/// The first cohort whose name matches wins. A missing name, no cohorts or no match all log
		/// and return an empty list, never null.
		/// </summary>
		public List<MinimapEventData> GetMinimapEventsForCohort(string cohortName)
		{
			if(string.IsNullOrEmpty(cohortName))
			{
				LogIt.Error(this, "Cannot GetMinimapEventsForCohort for a missing cohortName");
				return new List<MinimapEventData>();
			}

			if (null == cohorts ||
				cohorts.Count <= 0)
			{
				LogIt.Warn("MinimapEventDatabase doesn't seem to have any Cohorts.");
				return new List<MinimapEventData>();
			}

			for (int i = 0; i < cohorts.Count; ++i)
			{
				if (cohorts[i].name == cohortName)
				{
					// The caller gets a fresh list, so changing it leaves the cohort's own list
					// untouched.
					return CopyAndCleanList(cohorts[i].minimapEvents);
				}
			}
			LogIt.Error(this, "Could not find cohortName " + cohortName);
			return new List<MinimapEventData>();
		}

		/// <summary>
		/// Returns an empty list when the source is null. Otherwise it keeps only the entries that
		/// pass MeetsVersionRequirement, in their original order.
		/// </summary>
		private static List<MinimapEventData> CopyAndCleanList(List<MinimapEventData> minimapEvents)
		{
			var returnList = new List<MinimapEventData>();
			if (minimapEvents == null)
			{
				return returnList;
			}

			for (int i = 0; i < minimapEvents.Count; ++i)
			{
				if (MeetsVersionRequirement(minimapEvents[i]))
				{
					returnList.Add(minimapEvents[i]);
				}
			}

			return returnList;
		}

		/// <summary>
		/// Null entries are rejected. Example: app "1.3.9" with minVersion "1.4.0" fails, while app
		/// "1.4.2" with minVersion "1.4" passes, because System.Version treats the missing build
		/// number as -1.
		/// </summary>
		private static bool MeetsVersionRequirement(MinimapEventData minimapEventData)
		{
			if (minimapEventData == null)
			{
				LogIt.Error("MinimapDatabase", "null minimapEventData");
				return false;
			}

			string appVersionString = Application.version.Trim();
			if(string.IsNullOrEmpty(appVersionString))
			{
				LogIt.Error("MinimapDatabase", "Unexpected appVersionString " + appVersionString);
				// An empty version is treated as 0.0.0, so only events without a minVersion, or
				// with one of 0.0.0, can pass.
				appVersionString = "0.0.0";
			}
			System.Version version;
			try
			{
				version = new System.Version(appVersionString);
			}
			catch (System.Exception exception)
			{
				LogIt.Error("MinimapDatabase", "Unable to parse appVersionString " + appVersionString + ". Received " + exception + ": " + exception.Message);
				// System.Version throws for strings such as "1" or "1.x", so the app version falls
				// back to 0.0.0 rather than failing the lookup.
				version = new System.Version(0, 0, 0);
			}

			// if no min version string was specified, it's free to show
			string minimapMinVersionString = minimapEventData.minVersion;
			if(string.IsNullOrEmpty(minimapMinVersionString))
			{ 
				return true;
			}

			System.Version minimapMinVersion;
			try
			{
				minimapMinVersion = new System.Version(minimapMinVersionString);
			}
			catch (System.Exception exception)
			{
				LogIt.Error("MinimapDatabase", "Unable to parse minimapMinVersionString. Received " + exception + ": " + exception.Message);
				// An unparsable minVersion hides the event rather than showing it.
				return false;
			}
			
			return (version >= minimapMinVersion);
		}

		/// <summary>
		/// Returns null on every failure path and logs why. This includes an empty id, no cohorts,
		/// an unknown cohort, or an id missing from a matching cohort.
		/// </summary>
		public MinimapEventData GetMinimapEventInfo(string minimapEventId, string cohortName)
		{
			if(string.IsNullOrEmpty(minimapEventId))
			{
				LogIt.Error(this, "Cannot GetMinimapEventInfo of a missing minimapEventId");
				return null;
			}
			if(string.IsNullOrEmpty(cohortName))
			{
				LogIt.Error(this, "Missing cohortName.");
				// An empty cohort name falls back to the manager's default cohort instead of
				// failing.
				cohortName = MinimapEventManager.DefaultCohortName;
			}
			if(null == cohorts ||
				cohorts.Count <= 0)
			{
				Debug.LogWarning("MinimapEventDatabase doesn't seem to have any Cohorts.");
				return null;
			}
			
			for (int minimapEventCohortIndex = 0; minimapEventCohortIndex < cohorts.Count; ++minimapEventCohortIndex)
			{
				if (cohorts[minimapEventCohortIndex].name == cohortName)
				{
					var eventData = cohorts[minimapEventCohortIndex].GetMinimapEventData(minimapEventId);
					
					if (eventData == null)
					{
						var idsString = GetIdsString(cohorts[minimapEventCohortIndex]);
						LogIt.Error(this, "Could not find sData for minimap Event Id " + minimapEventId + " and cohortName " + cohortName + ". ids: " + idsString);
						return null;
					}

					return eventData;
				}
			}
			LogIt.Error(this, Time.frameCount + " Cannot find Minimap Event Info for " + minimapEventId);
			return null;
		}

		/// <summary>
		/// Builds the id list for the error log, for example "a, b, c" with no trailing separator.
		/// It returns "null" when the cohort or its events list is missing, and "empty" when there
		/// are no events.
		/// </summary>
		private static string GetIdsString(MinimapEventCohort cohort)
		{
			if (null == cohort ||
				null == cohort.minimapEvents)
			{
				if(null == cohort || 
					null == cohort.minimapEvents)
				{
					return "null";
				}
			}

			if(cohort.minimapEvents.Count <= 0)
			{
				return "empty";
			}

			string idsString = string.Empty;
			for(int i=0; i<cohort.minimapEvents.Count; ++i)
			{
				idsString += cohort.minimapEvents[i].ID;
				if (i < cohort.minimapEvents.Count - 1)
				{
					idsString += ", ";
				}
			}
			return idsString;
		}
		
		/// <summary>
		/// saving minimap to json file
		/// </summary>
		public void SaveToJson(string filename)
		{
			string json = SerializationHelpers.SerializeToContent<List<MinimapEventCohort>, JsonNetSerializer>(cohorts);

			json = Encryption.Encrypt(json);
			File.WriteAllText(filename + ".json", json);
		}

		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string json = File.ReadAllText(pathToJsonFileWithExtension);
			LoadFromJsonString(json);
		}
		
		/// <summary>
		/// Decryption has to come before deserialization to mirror SaveToJson. The result replaces
		/// cohorts entirely.
		/// </summary>
		private void LoadFromJsonString(string json)
		{
			json = Encryption.Decrypt(json);

			cohorts = SerializationHelpers.DeserializeFromContent<List<MinimapEventCohort>, JsonNetSerializer>(json);
		}
	}
}
