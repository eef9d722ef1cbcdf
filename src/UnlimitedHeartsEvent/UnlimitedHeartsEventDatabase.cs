/*
 * Asset holding event windows grouped by cohort. GetEventByDate finds the window containing a
 * moment for one cohort; SaveToJson and LoadFromJsonFile write and read the list as Json.NET text
 * passed through Encryption, and a load replaces the list in this asset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using QuameVio;
using FullInspector;

[CreateAssetMenu]
public class UnlimitedHeartsEventDatabase : ScriptableObject
{
	[SerializeField]
	private List<UnlimitedHeartsCohortDataPair> m_cohortDataList;
	
		public UnlimitedHeartsEventData GetEventByDate(DateTime dateTime, string cohortGroup)
		{
			 if(m_cohortDataList == null)
			 {
				 return null;
			 }
			for(int i = 0; i < m_cohortDataList.Count; ++i)
			{	
				// Cohort names must match exactly; every pair with that name is searched in list
				// order.
				if(m_cohortDataList[i].cohort != cohortGroup)
				{
					continue;
				}
				
				for(int j = 0; j < m_cohortDataList[i].events.Count; ++j)
				{
					UnlimitedHeartsEventData currentCheckData = m_cohortDataList[i].events[j];	
					DateTimeOffset startTime = currentCheckData.startDate; 					
					// The window is half-open: with hourDuration 24 it ends just before the same
					// clock time next day. A Utc-kind dateTime compares directly after implicit
					// conversion.
					DateTimeOffset endTime = startTime.Add(new TimeSpan(currentCheckData.hourDuration,0,0));				
					if(dateTime >= startTime && dateTime < endTime)
					{						
						return currentCheckData;
					}
				}	
			}
			return null;
		}

		#region mutating methods
		
		public void SaveToJson(string filename)
		{
			string fileContent = FullInspector.SerializationHelpers.SerializeToContent<List<UnlimitedHeartsCohortDataPair> , FullInspector.JsonNetSerializer>(m_cohortDataList);
			fileContent = Encryption.Encrypt(fileContent);
			File.WriteAllText(filename + ".json",fileContent);
		}

		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string jsonString = File.ReadAllText(pathToJsonFileWithExtension);
			LoadFromJsonString(jsonString);
		}
		
		private void LoadFromJsonString(string json)
		{
			json = Encryption.Decrypt(json);

			List<UnlimitedHeartsCohortDataPair> newList = null;
			
			try
			{
				newList = SerializationHelpers.DeserializeFromContent<List<UnlimitedHeartsCohortDataPair> , FullInspector.JsonNetSerializer>(json);
			}
			catch(Exception e)
			{
				newList = null;
				throw e;
			}
			finally
			{
				// The current list is replaced only by a non-null result; on an exception it stays
				// and the exception propagates.
				if(newList != null)
				{
					m_cohortDataList = newList;
				}
			}
		}
		#endregion
}
