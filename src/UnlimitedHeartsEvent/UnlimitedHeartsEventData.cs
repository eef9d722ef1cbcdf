/*
 * Holds one event window read from JSON: an id, a start date string, a length in hours and a
 * localization id. Because of OptIn, only JsonProperty fields are serialized.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class UnlimitedHeartsEventData
{
	[SerializeField]
	[JsonProperty("id")]
	public string m_id;
	
	[SerializeField]
	[JsonProperty("startDate")]
	public string m_startDate; //UTC YYYY-MM-DD. 0:00:00
	
	[SerializeField]
	[JsonProperty("hourDuration")]
	public int m_hourDuration;
	
	[SerializeField]
	[JsonProperty("messageLocalizationId")]
	public string m_messageLocalizationId;
	
	public string id { get { return m_id; } }
	private DateTimeOffset? m_parsedStartDate = null;
	public DateTimeOffset startDate 
	{ 
		get {
			// Parsed once with DateTime.TryParse under the current culture, then cached; the
			// parsed fields are taken as UTC with zero offset and milliseconds dropped, whatever
			// the parsed kind.
			if(m_parsedStartDate == null)
			{
				DateTime outDate;					 
				if(DateTime.TryParse(m_startDate, out outDate))
				{
					m_parsedStartDate = new DateTimeOffset(outDate.Year, outDate.Month, outDate.Day, outDate.Hour, outDate.Minute, outDate.Second, TimeSpan.Zero);	
				}
			}
			return (DateTimeOffset)m_parsedStartDate;
		} 
	}	 
	public int hourDuration { get { return m_hourDuration; } }
	public string messageLocalizationId { get { return m_messageLocalizationId; } }
}
