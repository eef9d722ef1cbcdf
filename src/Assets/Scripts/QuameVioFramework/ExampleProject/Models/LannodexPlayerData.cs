/*
 * Holds one player's saved progress as a serializable extension of ExampleProject.PlayerData, and
 * adds the IapPurchaseInfo purchase record. Coins are not stored as a balance but as a ledger of
 * named signed transactions whose sum is the balance. AddCoinTransaction appends to that ledger
 * and, before any credit, cancels a negative balance. GetDailyGiftDay works out the next
 * daily-gift streak day from the last award time. Dump writes a short text summary of a few key
 * fields.
 */
namespace QuameVio.Lannodex
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using ExampleProject;
	using UnityEngine;

	[Serializable]
	public class LannodexPlayerData : ExampleProject.PlayerData
	{
		// Common
		public int lastLevelCompleted = -1;
		/// <summary>
		/// Ledger keyed by transaction id, each value a signed coin amount. Because entries are
		/// added with Dictionary.Add, every id must be unique.
		/// </summary>
		public Dictionary<string, int> coinTransactions = new Dictionary<string, int>();
		public Inventory<BoosterType> boosterInventory = new Inventory<BoosterType>();
		public Dictionary<string, MissionProgress> missionProgress = new Dictionary<string, MissionProgress>();
		public string playerId;
		public bool isTester;
		public DateTimeOffset unlimitedHeartsEventTimeStamp;
		public string currentUnlimitedHeartsEvent;
		public string currentMissionId;
		public int currentLevelAttempts;
		public int boosterInventoryUpdatedOn;
		public string facebookId;
		public Dictionary<string, DateTimeOffset> recentHeartsRecieved = new Dictionary<string, DateTimeOffset>();
		public bool earnedFacebookIncent;

		// Papa Quest
		public bool papaQuestFtueSeen;
		public string activePapaQuestId;

		[Obsolete("Use activePapaQuestCohortName instead. We should use a string instead of an index because the index order got changed.")]
		public int activePapaQuestCohort = 1;
		public string activePapaQuestCohortName;
		public DateTimeOffset activePapaQuestExpiration;
		public int activePapaQuestProgress;
		public int activePapaQuestSeenProgress;
		public int activePapaQuestExtentions;
		public bool activePapaQuestPlayerHasSeen;
		public string activePapaQuestPlannedReward;
		public bool activePapaQuestPaidToWin;
		public bool papaQuestFirstQuestPlayed;

		// Gifts
		public bool usedFreebeeSecondChance;
		public bool seenFTUESecondChance;
		public int dailyGiftStreak;
		public List<string> oneTimeRewardsCollected = new List<string>();
		/// <summary>
		/// MinValue has zero ticks, which GetDailyGiftDay reads as never awarded.
		/// </summary>
		public DateTimeOffset dailyGiftLastTimeAwarded = DateTimeOffset.MinValue;

		// Booster Stats
		public int totalBoostersUsed;

		// Double rewards RV
		public int rvViewsToday;
		public DateTimeOffset rvLastViewTime;
		public DateTimeOffset rvLastViewTimeCollection;

		// Has the user seen the "Infinity Unlocked" pop-up?
		public bool UnlockedInfinityMode;
		public int highestInfinityLevelCompleted;

		// Challenge Screen
		public int challengeProgress;
		public bool challengeRewardCollected;
		public bool allLevelsCompletedPopupShown;
		public int challengeCrownsAcquired;
		
		// FTUEs / First time tracking
		public List<string> completedFtues = new List<string>();
		/// <summary>
		/// Taken when the instance is constructed, as the current local time with its offset.
		/// </summary>
		public DateTimeOffset timeOfInstall = DateTimeOffset.Now;
		public string currentInfinityLevelInfo = string.Empty;
		public string activeChallengeId = string.Empty;
		/// <summary>
		/// Each of the three difficulties starts with an empty list, so lookups by Easy, Medium or
		/// Hard find a list without a prior check.
		/// </summary>
		public Dictionary<InfinityLevelDifficulty, List<int>> infinityLevelsPlayed = new Dictionary<InfinityLevelDifficulty, List<int>>()
		{
			{ InfinityLevelDifficulty.Easy, new List<int>() },
			{ InfinityLevelDifficulty.Medium, new List<int>() },
			{ InfinityLevelDifficulty.Hard, new List<int>() }
		};

		// Seasonal Events
		public string activeSeasonalEventId;
		public int activeSeasonalEventCohort;
		public string activeSeasonalEventCohortName;
		public List<string> seasonalEventsPlayed = new List<string>();
		public int activeSeasonalEventProgress;
		public int activeSeasonalEventSeenProgress;
		public bool activeSeasonalEventPlayerHasSeen;
		public bool activeSeasonalEventPaidToWin;
		public DateTime activeSeasonalEventPlayerStartTime;

		// Mivilin Inventory
		public List<string> lannodexSeenInventory = new List<string>();
		public List<string> decorationsSeenInventory = new List<string>();
		/// <summary>
		/// The village location starts out already seen, matching the default
		/// CurrentCollectionLocationId below.
		/// </summary>
		public List<string> locationsSeenInventory = new List<string> { "villageLocation" };
		public List<string> locationsSeenFirstTimeInventory = new List<string> { "villageLocation" };

		// Active Minimap Daily
		public int activeMinimapEventProgress;
		public string activeMinimapEventId = string.Empty;
		public bool shopFTUEPopupShown;
		public bool activeMinimapEventFTUEPopupShown;
		public bool activeMinimapEventTimeOutPopupShown;
		public DateTimeOffset activeMinimapEventStartTime;
		public string activeMinimapEventLastLevelOutcome = string.Empty;
		public DateTimeOffset activeMinimapLastLevelOutcomeDate;
		public bool activeMinimapEventIntroAnimShown;
		public bool activeMinimapEventRewardsGiven;
		public List<string> minimapEventsPlayed = new List<string>();

		// Collection Locations
		public string CurrentCollectionLocationId = "villageLocation";
		public List<string> UnlockedCollectionLocations = new List<string>();
		public string NewLocationIdForSale;
		public long NewLocationSaleEndTime;
		
		// Placemat positions
		public PlacematPlayerData placematPositions;

		// IAP purchases list
		public List<IapPurchaseInfo> iapPurchaseHistory = new List<IapPurchaseInfo>();
		
		// Unlocked NPCs
		public List<string> unlockedNPCs = new List<string>();
		
		public bool discontinuedBoostersCreditGiven;
		
		// Missions intros
		public string missionNpcNotYetAwarded;
		public string MissionNpcDialogNotYetSpoken;

		// Swrve ids
		public List<string> swrveIds = new List<string>();

		// USER LANG
		public string playerLanguage = string.Empty;

		// Lily
		public bool mivilinLilyUnlocked = false;
		
		//Smurfette
		public bool smurfetteFtueLevelPlayed = false;
		
		/// <summary>
		/// All defaults come from the field initializers above.
		/// </summary>
		public LannodexPlayerData()
		{
		}

		/// <summary>
		/// Fixed version string for this data class, overriding the base property.
		/// </summary>
		public override string version
		{
			get { return "0.3"; }
		}

		/// <summary>
		/// Only the seven booster types listed here are counted; other inventory entries are left
		/// out of the total.
		/// </summary>
		public int GetTotalBoosters()
		{
			int totalBoosters = 0;

			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.QueueExtend);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.RainbowBubble);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.SuperFill);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.VerticalZap);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.HorizontalZap);
			totalBoosters += this.boosterInventory.GetQuantity(BoosterType.ColorClear);

			return totalBoosters;
		}

		/// <summary>
		/// Builds one "name: value" line per field through the private overload. Coin transactions
		/// are flattened into "(id, amount), " pairs, or the word null if the ledger is null. The
		/// placemat NPC count is added only when its array is set.
		/// </summary>
		public string Dump()
		{
			var dumpString = new StringBuilder();
			dumpString.Append(this.Dump("playerId", this.playerId));
			dumpString.Append(this.Dump("facebookId", this.facebookId));
			// highestLevelCompletedIndex, hearts and heartReplenishStartTime are inherited from
			// PlayerData.
			dumpString.Append(this.Dump("highestLevelCompletedIndex", this.highestLevelCompletedIndex));

			var coinTransactionsString = string.Empty;
			if (this.coinTransactions == null)
			{
				coinTransactionsString = "null";
			}
			else
			{
				foreach (KeyValuePair<string, int> entry in this.coinTransactions)
				{
					coinTransactionsString += "(" + entry.Key + ", " + entry.Value + "), ";
				}
			}
			dumpString.Append(this.Dump("coinTransactions", coinTransactionsString));

			dumpString.Append(this.Dump("hearts", this.hearts));
			dumpString.Append(this.Dump("heartReplenishStartTime", this.heartReplenishStartTime));

			if (this.placematPositions.npcs != null)
			{
				dumpString.Append(this.Dump("Placemat positions count:", this.placematPositions.npcs.Length.ToString()));
			}

			return dumpString.ToString();
		}

		/// <summary>
		/// string.Format prints a null value as empty text; Dump("hearts", 5) gives "hearts: 5\n".
		/// </summary>
		private string Dump(string name, object value)
		{
			return string.Format("{0}: {1}\n", name, value);
		}

		/// <summary>
		/// Get the day value for the current claim of the daily gift.
		/// </summary>
		/// <returns>Day value or null if not collectible.</returns>
		public int? GetDailyGiftDay()
		{
			// Zero ticks means no gift was ever awarded (the MinValue default), and this gives day
			// 0 rather than null.
			if (dailyGiftLastTimeAwarded.Ticks == 0)
			{
				return 0;
			}

			// Check if we already collected daily gift today. This means this is local time correct.
			var lastAwardDateTime = dailyGiftLastTimeAwarded.LocalDateTime;
			// Both times are converted to local time, so the "today" check follows the device's
			// local midnight.
			var currentLocalDateTime = DateTimeOffset.Now.LocalDateTime;
			
			// The >= also blocks a claim when the stored award date lies after today's local date.
			if (lastAwardDateTime.Date >= currentLocalDateTime.Date)
			{
				// Last claim happened today, don't allow collecting.
				return null;
			}

			// Check if the claim was the day before
			var yesterdaysDate = currentLocalDateTime - new TimeSpan(1, 0, 0, 0);
			// With dailyGiftStreak 3 and the last award dated yesterday, this returns 4; the
			// stored streak is not changed here.
			if (dailyGiftLastTimeAwarded.Date == yesterdaysDate.Date)
			{
				return dailyGiftStreak + 1;
			}

			// If we're 2+ days before then the streak restarts
			return 1;
		}

		/// <summary>
		/// Sums every ledger entry without clamping, so the result can be negative; entries 100 and
		/// -150 give -50.
		/// </summary>
		public int GetUnadjustedCoins()
		{
			var unadjustedCoins = 0;

			foreach (KeyValuePair<string, int> kvp in this.coinTransactions)
			{
				unadjustedCoins += kvp.Value;
			}

			return unadjustedCoins;
		}

		/// <summary>
		/// The same sum clamped at zero, so the -50 example gives 0.
		/// </summary>
		public int GetCoins()
		{
			return Mathf.Max(0, GetUnadjustedCoins());
		}

		/// <summary>
		/// If the balance is negative and a credit arrives, a pardon entry first brings the sum to
		/// zero, so the debt does not absorb the credit. Example: balance -50, add 30; the pardon
		/// adds +50, then +30 is added, for a new balance of 30. Debits and zero values never
		/// trigger a pardon.
		/// </summary>
		public void AddCoinTransaction(string transactionId, int value)
		{
			var currentCoins = GetUnadjustedCoins();
			if (currentCoins < 0 && value > 0)
			{
				// The key is the current UTC ticks plus a fixed suffix; Dictionary.Add throws if
				// that key already exists.
				var adjustmentId = DateTimeOffset.UtcNow.UtcTicks + "-NEGATIVECOINSPARDON";
				this.coinTransactions.Add(adjustmentId, -currentCoins);
			}

			// A repeated or null transactionId makes Add throw, even if a pardon entry was already
			// recorded just above.
			this.coinTransactions.Add(transactionId, value);
		}
	}
	
	/// <summary>
	/// One in-app purchase record, stored in iapPurchaseHistory: the purchase time, the sku, the
	/// price and the reward amount granted.
	/// </summary>
	public class IapPurchaseInfo
	{
		public System.DateTime date;
		public string sku;
		public float price;
		public int rewardAmount;

		public IapPurchaseInfo(System.DateTime date, string sku, float price, int rewardAmount)
		{
			this.date = date;
			this.sku = sku;
			this.price = price;
			this.rewardAmount = rewardAmount;
		}
	}
}
