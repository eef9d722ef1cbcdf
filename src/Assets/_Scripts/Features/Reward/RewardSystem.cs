/*
 * Picks and grants rewards. A draw starts from the reward database's rewards for the current
 * version. It keeps those in the requested pools, at or below the level limit, and not yet
 * collected as one-shots. If any of those are guaranteed, it keeps only one of them. Otherwise it
 * runs a weighted raffle. Streak days map to box tiers, and tiers map to pools. Granting a reward
 * writes coins, boosters, hearts and unlocked NPCs through the inventory, the save service and the
 * heart service. `rewardDatabase` and `heartService` are static and must be assigned before a draw
 * or a grant.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;

public static class RewardSystem
{
	public static RewardDatabase rewardDatabase;

	public static HeartService heartService;

	/// <summary>
	/// Scratch list shared by every draw; each draw clears it and refills it, so its contents are
	/// only meaningful during one call.
	/// </summary>
	private static List<RewardData> options = new List<RewardData>();

	private static LannodexSaveService saveService => LannodexSaveService.Instance;

	/// <summary>
	/// Gives the draw a budget of 10 redraws and returns null when that runs out or no reward
	/// qualifies.
	/// </summary>
	public static RewardData GetWeightedRandomRewardFromPools(int highestLevel, int[] pools)
	{
		return GetWeightedRandomRewardFromPoolHelper(highestLevel, pools, 10);
	}

	/// <summary>
	/// Each redraw rebuilds the candidates from scratch and decrements `retries`, so the recursion
	/// ends after at most 10 rejected picks.
	/// </summary>
	private static RewardData GetWeightedRandomRewardFromPoolHelper(int highestLevel, int[] pools, int retries)
	{
		if (retries == 0)
		{
			return null;
		}
		options.Clear();
		options.AddRange(rewardDatabase.currentVersionData.rewards);
		// The limit passed is one above `highestLevel`, e.g. `highestLevel` 20 keeps rewards whose
		// `requiredLevel` is 21 or lower.
		GetRefinedRewards(highestLevel + 1, pools);
		Raffle<RewardData> raffle = new Raffle<RewardData>();
		for (int i = 0; i < options.Count; i++)
		{
			raffle.SetWeight(options[i], options[i].weight);
		}
		// An empty candidate set returns null at once without spending a retry.
		if (options.Count == 0)
		{
			return null;
		}
		// A single candidate, such as the one left after guaranteed filtering, is returned without
		// the raffle.
		RewardData rewardData = options[0];
		if (options.Count > 1)
		{
			rewardData = raffle.PickWinner();
		}
		// Only the first booster's NPCID is checked; the draw is redone once that NPC is already
		// unlocked.
		if (rewardData.boosters[0].NPCID == "LilyMivilin" && saveService.playerData.mivilinLilyUnlocked)
		{
			return GetWeightedRandomRewardFromPoolHelper(highestLevel, pools, retries - 1);
		}
		// During the unlimited-hearts event, heart boosters are stripped; a reward with nothing
		// left is redrawn instead of granted.
		if (heartService.isUnlimitedHeartsEventActive)
		{
			RewardData rewardWithoutHearts = RemoveHeartBooster(rewardData);
			if (rewardWithoutHearts == null || rewardWithoutHearts.boosters == null || rewardWithoutHearts.boosters.Count == 0)
			{
				return GetWeightedRandomRewardFromPoolHelper(highestLevel, pools, retries - 1);
			}
			return rewardWithoutHearts;
		}
		return rewardData;
	}

	/// <summary>
	/// Builds a new RewardData from the given one and removes every UnlimitedHearts entry from that
	/// instance's booster list. Null input, or a null booster list, is returned unchanged.
	/// </summary>
	private static RewardData RemoveHeartBooster(RewardData rewardData)
	{
		if (rewardData == null || rewardData.boosters == null)
		{
			return rewardData;
		}
		RewardData rewardWithoutHearts = new RewardData(rewardData);
		// Iterates backwards so `RemoveAt` does not shift entries that are still to be checked.
		for (int boosterIndex = rewardWithoutHearts.boosters.Count - 1; boosterIndex >= 0; boosterIndex--)
		{
			if (rewardWithoutHearts.boosters[boosterIndex].booster == BoosterType.UnlimitedHearts)
			{
				rewardWithoutHearts.boosters.RemoveAt(boosterIndex);
			}
		}
		return rewardWithoutHearts;
	}

	/// <summary>
	/// Maps the day onto a 7-day cycle from 1 to 7: day 8 gives 0 then 1 (Bronze), day 14 gives 6
	/// then 7 (Gold). Day 0 gives -1 % 7 = -1, then 0, which hits the default branch and returns
	/// None.
	/// </summary>
	public static PrizeBoxType GetBoxTypeForDay(int streakDay)
	{
		streakDay--;
		streakDay %= 7;
		switch (++streakDay)
		{
		case 1:
		case 2:
		case 3:
		case 4:
			return PrizeBoxType.Bronze;
		case 5:
		case 6:
			return PrizeBoxType.Silver;
		case 7:
			return PrizeBoxType.Gold;
		default:
			LogIt.Error("DailyGiveCalculator", "GetBoxTypeForDay(" + streakDay + ") got a bad streak");
			return PrizeBoxType.None;
		}
	}

	/// <summary>
	/// Each tier draws from exactly one pool: Bronze from pool 0 (the default element of `new
	/// int[1]`), Silver 1, Gold 2, MivilinLily 3.
	/// </summary>
	public static RewardData GetGiftsForRewardTier(int highestLevel, PrizeBoxType rewardTier)
	{
		switch (rewardTier)
		{
		case PrizeBoxType.None:
			return null;
		case PrizeBoxType.Gold:
			return GetWeightedRandomRewardFromPools(highestLevel, new int[1] { 2 });
		case PrizeBoxType.Silver:
			return GetWeightedRandomRewardFromPools(highestLevel, new int[1] { 1 });
		case PrizeBoxType.Bronze:
			return GetWeightedRandomRewardFromPools(highestLevel, new int[1]);
		case PrizeBoxType.MivilinLily:
			return GetWeightedRandomRewardFromPools(highestLevel, new int[1] { 3 });
		default:
			LogIt.Error("DailyGiveCalculator", "Cannot get reward for rewardTier " + rewardTier);
			return null;
		}
	}

	/// <summary>
	/// A one-shot reward's id is recorded before the boosters are granted, so later draws drop it
	/// in `RemoveEarnedOneshotRewards`.
	/// </summary>
	public static void UpdateRewardDataInInventory(RewardData data, RewardSequenceType rewardSequenceType = RewardSequenceType.HEFTYSCHALLENGE)
	{
		if (data.oneshot)
		{
			saveService.playerData.oneTimeRewardsCollected.Add(data.id);
		}
		for (int i = 0; i < data.boosters.Count; i++)
		{
			BoosterTouple reward = data.boosters[i];
			UpdateInventory(reward, rewardSequenceType);
		}
	}

	/// <summary>
	/// The sequence type only selects the coin source tag; other booster kinds ignore it.
	/// </summary>
	public static void UpdateInventory(BoosterTouple reward, RewardSequenceType type = RewardSequenceType.HEFTYSCHALLENGE)
	{
		if (reward == null)
		{
			LogIt.Error("RewardSystemService", "null reward");
			return;
		}
		switch (reward.booster)
		{
		case BoosterType.CoinsSingle:
			if (type == RewardSequenceType.HEFTYSCHALLENGE)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.HEFTYCHALLENGE);
			}
			else if (type == RewardSequenceType.SEASONAL)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.GIFTSEASONAL);
			}
			else if (type == RewardSequenceType.DAILYGIFT)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.DAILYGIFT);
			}
			else if (type == RewardSequenceType.PAPAQUEST)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.GIFTPAPA);
			}
			else if (type == RewardSequenceType.IAP)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.BUYCOINS);
			}
			else if (type == RewardSequenceType.VIDEO_AD)
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.VIDEO_AD);
			}
			else
			{
				MivilinInventory.AddCoins(reward.quantity, CoinEffector.OTHER);
			}
			break;
		case BoosterType.CoinsPapaReward:
			MivilinInventory.AddCoins(reward.quantity, CoinEffector.GIFTPAPA);
			break;
		case BoosterType.MoreBubbles:
			saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, reward.quantity);
			break;
		case BoosterType.QueueExtend:
			break;
		case BoosterType.RainbowBubble:
			saveService.playerData.boosterInventory.Add(BoosterType.RainbowBubble, reward.quantity);
			break;
		case BoosterType.SuperFill:
			saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, reward.quantity);
			break;
		case BoosterType.HorizontalZap:
			saveService.playerData.boosterInventory.Add(BoosterType.HorizontalZap, reward.quantity);
			break;
		case BoosterType.VerticalZap:
			saveService.playerData.boosterInventory.Add(BoosterType.VerticalZap, reward.quantity);
			break;
		case BoosterType.ColorClear:
			saveService.playerData.boosterInventory.Add(BoosterType.ColorClear, reward.quantity);
			break;
		case BoosterType.StarShower:
			saveService.playerData.boosterInventory.Add(BoosterType.StarShower, reward.quantity);
			break;
		case BoosterType.UnlimitedHearts:
			// Quantity is read as hours of unlimited hearts.
			heartService.GrantUnlimitedHeartsBooster(new TimeSpan(reward.quantity, 0, 0));
			break;
		case BoosterType.ExtraHearts:
			heartService.AddExtraHeart(reward.quantity);
			break;
		case BoosterType.NPCUnlock:
			// Adds the NPC only when it is absent, so repeat grants leave one entry.
			if (!saveService.playerData.unlockedNPCs.Contains(reward.NPCID))
			{
				saveService.playerData.unlockedNPCs.Add(reward.NPCID);
			}
			break;
		case BoosterType.MivilinLilyBoosterOnce:
			LogIt.Error("RewardSystemService", "Unexpected BoosterType.MivilinLilyBoosterOnce");
			break;
		case BoosterType.None:
			LogIt.Error("RewardSystemService", "Unexpected BoosterType.None");
			break;
		// These kinds, like QueueExtend above, change nothing in the inventory.
		case BoosterType.Aimline:
		case BoosterType.SuperFillInLevel:
			break;
		default:
			LogIt.Error("DailyGiftAction", "Did not recognize award " + reward);
			break;
		}
	}

	/// <summary>
	/// Filters run in order: pool, level, collected one-shots, then the guaranteed collapse, which
	/// sees only what survived the earlier filters.
	/// </summary>
	private static void GetRefinedRewards(int highestLevel, int[] pools)
	{
		options.AddRange(rewardDatabase.currentVersionData.rewards);
		RemoveRewardsOutsidePools(pools);
		RemoveRewardsAboveLevel(highestLevel);
		RemoveEarnedOneshotRewards();
		PrioritizeGuaranteedRewards();
	}

	/// <summary>
	/// A reward survives when its pool equals any entry of `pools`; an empty array removes every
	/// candidate.
	/// </summary>
	private static void RemoveRewardsOutsidePools(int[] pools)
	{
		bool isOutsidePools = true;
		for (int optionIndex = options.Count - 1; optionIndex >= 0; optionIndex--)
		{
			isOutsidePools = true;
			for (int i = 0; i < pools.Length; i++)
			{
				if (options[optionIndex].pool == pools[i])
				{
					isOutsidePools = false;
				}
			}
			if (isOutsidePools)
			{
				options.RemoveAt(optionIndex);
			}
		}
	}

	/// <summary>
	/// Removal is strict: a reward whose `requiredLevel` equals `level` stays.
	/// </summary>
	private static void RemoveRewardsAboveLevel(int level)
	{
		for (int optionIndex = options.Count - 1; optionIndex >= 0; optionIndex--)
		{
			if (options[optionIndex].requiredLevel > level)
			{
				options.RemoveAt(optionIndex);
			}
		}
	}

	/// <summary>
	/// A one-shot reward is dropped if its id appears anywhere in the player's collected list;
	/// rewards that are not one-shot are never removed here.
	/// </summary>
	private static void RemoveEarnedOneshotRewards()
	{
		for (int optionIndex = options.Count - 1; optionIndex >= 0; optionIndex--)
		{
			if (!options[optionIndex].oneshot)
			{
				continue;
			}
			bool isCollected = false;
			for (int i = 0; i < saveService.playerData.oneTimeRewardsCollected.Count; i++)
			{
				if (saveService.playerData.oneTimeRewardsCollected[i].Equals(options[optionIndex].id))
				{
					isCollected = true;
				}
			}
			if (isCollected)
			{
				options.RemoveAt(optionIndex);
			}
		}
	}

	/// <summary>
	/// If any candidate is guaranteed, the list collapses to the guaranteed one with the lowest
	/// weight. Because the comparison is strict, ties keep the earliest candidate, e.g. weights 5,
	/// 3, 3 keep the first 3.
	/// </summary>
	private static void PrioritizeGuaranteedRewards()
	{
		RewardData rewardData = null;
		int lowestWeight = -1;
		for (int i = 0; i < options.Count; i++)
		{
			if (options[i].guaranteed && (lowestWeight < 0 || lowestWeight > options[i].weight))
			{
				lowestWeight = options[i].weight;
				rewardData = options[i];
			}
		}
		if (rewardData != null)
		{
			options.Clear();
			options.Add(rewardData);
		}
	}

	/// <summary>
	/// Rank bands map to fixed reward ids. Any rank outside 1 to 200, including 0 or a negative
	/// rank, falls to "ChallengeReward_201_plus".
	/// </summary>
	public static RewardData GetRewardDataBasedOnRankForHeftysChallenge(int rank)
	{
		RewardData reward;
		if (rank == 1)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_1");
		}
		else if (rank == 2)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_2");
		}
		else if (rank == 3)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_3");
		}
		else if (rank >= 4 && rank <= 10)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_4_10");
		}
		else if (rank >= 11 && rank <= 25)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_11_25");
		}
		else if (rank >= 26 && rank <= 50)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_26_50");
		}
		else if (rank >= 51 && rank <= 100)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_51_100");
		}
		else if (rank >= 101 && rank <= 200)
		{
			reward = rewardDatabase.GetReward("ChallengeReward_101_200");
		}
		else
		{
			reward = rewardDatabase.GetReward("ChallengeReward_201_plus");
		}
		return reward;
	}

	/// <summary>
	/// Logs and returns null when the database is unset or the id has no reward; otherwise returns
	/// the database entry.
	/// </summary>
	public static RewardData GetRewardDataBasedOnId(string rewardId)
	{
		if (rewardDatabase == null)
		{
			LogIt.Error("RewardSystemService", "null rewardDatabase");
			return null;
		}
		RewardData reward = rewardDatabase.GetReward(rewardId);
		if (reward == null)
		{
			LogIt.Error("Rewardsystem", "Reward data not found for id :" + rewardId);
			return null;
		}
		return reward;
	}
}
