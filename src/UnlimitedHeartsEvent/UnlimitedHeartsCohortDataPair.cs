/*
 * Pairs a cohort name with its event list; Unity and Json.NET both fill the private fields, while
 * the read-only properties are excluded from JSON and return the stored list itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class UnlimitedHeartsCohortDataPair
{
	[SerializeField]
	[JsonProperty("cohort")]
	private string m_cohort;
	
	[SerializeField]
	[JsonProperty("events")]
	private List<UnlimitedHeartsEventData> m_events;
	
	[JsonIgnore]
	public string cohort { get { return m_cohort; } }
	
	[JsonIgnore]
	public List<UnlimitedHeartsEventData> events { get { return m_events; } }
}
