/*
 * Serializable definition of one seasonal event: localization and art IDs, mission settings, a
 * level gate, reward and cost values, start and end times as both text and parsed DateTime, and
 * files to download. ToString gives a multi-line summary for logging.
 */
namespace QuameVio.Lannodex
{
	using System;
	using System.Collections.Generic;

	using QuameVio.BubbleShooter;
	using System.Text;

	[Serializable]
	public class SeasonalEventData 
	{
		public string ID;
		public string headerLocID;
		public string mainChallengePopupImageId;
		public string secondaryChallengePopupImageId;
		public int mainChallengePopupImageIndex;
		public int secondaryChallengePopupImageIndex;
		public string objectiveIcon;
		public string blurbID;
		public bool drawer;
		public PapaMissionType missionType;
		public List<string> superType = new List<string>();
		public List<int> superSelect = new List<int>();
		public List<BubbleColorMask> color = new List<BubbleColorMask>();
		public int requiredLevel;
		public string rewardIcon;
		public int amount;
		public int basePayToWinCost;
		public string rewardDataId;
		/// <summary>
		/// Placeholder pattern until real data is loaded. The parsed fields stay DateTime.MinValue
		/// until something assigns them; nothing here parses these strings.
		/// </summary>
		public string startDateTime = "mm/dd/yyyy hh:mm:ss";
		public string endDateTime = "mm/dd/yyyy hh:mm:ss";
		public DateTime parsedStartTime = DateTime.MinValue;
		public DateTime parsedEndTime = DateTime.MinValue;

		//asset download stuff
		public List<string> filesToDownload = new List<string>();

		public SeasonalEventData()
		{
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(Dump("Seasonal Event ID:", ID));
			// ToLongTimeString prints only the time of day, so two events on different dates with
			// the same clock time dump the same.
			sb.Append(Dump("parsedStartTime:", parsedStartTime.ToLongTimeString()));
			sb.Append(Dump("parsedEndTime:", parsedEndTime.ToLongTimeString()));
			sb.Append(Dump("amount:", amount));
			sb.Append(Dump ("requiredLevel:", requiredLevel));

			return sb.ToString();
		}
		private string Dump(string name, Object value)
		{
			// Each entry becomes one "label: value" line; the labels passed in already end with a
			// colon, giving lines like "amount:: 5".
			return string.Format("{0}: {1}\n", name, value);
		}
	}
}
