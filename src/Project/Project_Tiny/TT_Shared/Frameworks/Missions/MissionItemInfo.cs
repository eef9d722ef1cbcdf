using System;
using UnityEngine;

/// <summary>
/// Information about one mission reward item.
/// </summary>
[Serializable]
public class MissionItemInfo
{
	public string itemId;
	public string prettyNameSingular;
	public string prettyNamePlural;

}
