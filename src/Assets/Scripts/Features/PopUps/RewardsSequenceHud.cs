/*
 * Drives the rewards popup sequence: PopRewards stores the reward and sequence type, subscribes to
 * the popup's two close events, configures and opens the popup, and keeps the caller's completion
 * callback. Closing without an NPC writes the rewards to the inventory and fires the callback.
 * Closing with an NPC hands the NPC id to the unlock dialogue FSM, and
 * HandleArbitraryNPCUnlockDone then writes the rewards and fires the callback for that path. A
 * reward of exactly one NPCUnlock booster skips the popup and goes straight to the NPC path.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class RewardsSequenceHud : MonoBehaviour
	{
		[SerializeField]
		private Transform m_coinTarget;

		[SerializeField]
		private Transform m_heartTarget;

		[SerializeField]
		private Animator m_heartCollectAnim;

		[SerializeField]
		private Transform m_boostersTarget;

		[SerializeField]
		private Animator m_boostersCollectAnim;

		[SerializeField]
		private CollectionHudManager m_hudManager;

		private RewardSequenceType m_rewardSequenceType;

		private RewardData m_rewardData;

		private IPopupService m_popupService => NewPopupService.Instance;

		/// <summary>
		/// Holds only the latest caller's callback; each PopRewards call replaces it, and a null
		/// callback produces an error log when the sequence ends.
		/// </summary>
		private event Action RewardSequenceDone;

		public void PopRewards(RewardData rewardData, RewardSequenceType sequenceType, string rewardIconId = "", bool paidToWin = false, Action rewardSequenceDoneCallback = null)
		{
			m_rewardData = rewardData;
			if (m_popupService == null || m_rewardData == null)
			{
				LogIt.Error(this, "PopRewards experienced a null m_popupService or rewardData");
				rewardSequenceDoneCallback?.Invoke();
				return;
			}
			RewardsSequencePopup popup = m_popupService.GetPopup<RewardsSequencePopup>("RewardsSequencePopup");
			if (popup == null)
			{
				LogIt.Error(this, "PopRewards experienced a null popup");
				rewardSequenceDoneCallback?.Invoke();
				return;
			}
			// Unsubscribing before subscribing keeps repeated PopRewards calls on the same popup
			// from stacking duplicate handlers.
			popup.closeEventWithoutNPC -= HandleCloseRewardsWithoutNPC;
			popup.closeEventWithoutNPC += HandleCloseRewardsWithoutNPC;
			popup.closeEventWithNPC -= HandleCloseRewardsWithNPC;
			popup.closeEventWithNPC += HandleCloseRewardsWithNPC;
			if (paidToWin)
			{
				InputLocker.Reset();
			}
			m_rewardSequenceType = sequenceType;
			RewardSequenceDone = rewardSequenceDoneCallback;
			if (m_rewardSequenceType == RewardSequenceType.PAPAQUEST)
			{
				ActivePapaQuest currentQuestState = ((PapaQuestService.instance != null) ? PapaQuestService.instance.GetCurrentQuestState() : null);
				string rewardId = m_rewardData.id;
				Sony.Analytics.Quest_Event(QuestEffector.REWARDED, currentQuestState, rewardId);
			}
			popup.SetupPopup(m_rewardData, m_rewardSequenceType, m_hudManager, m_coinTarget, m_heartTarget, m_heartCollectAnim, m_boostersTarget, m_boostersCollectAnim, rewardIconId);
			if (popup.movementTarget != null && base.transform != null)
			{
				popup.movementTarget.position = base.transform.position;
				// Starts the popup's movement target at this HUD's position and almost zero scale.
				popup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
			}
			else
			{
				LogIt.Error(this, "null movementTarget or transform");
			}
			if (popup.gameObjectActive)
			{
				LogIt.Error(this, "already active");
				popup.gameObjectActive = false;
			}
			// A reward of exactly one NPCUnlock booster bypasses the popup: for example boosters =
			// [NPCUnlock with id X] goes straight to the unlock dialogue with X, and the popup is
			// never opened.
			if (m_rewardData.boosters != null && m_rewardData.boosters.Count == 1)
			{
				BoosterTouple boosterTouple = m_rewardData.boosters[0];
				if (boosterTouple == null)
				{
					LogIt.Error(this, "theOneReward is null");
					rewardSequenceDoneCallback?.Invoke();
					return;
				}
				if (boosterTouple.booster == BoosterType.NPCUnlock)
				{
					HandleCloseRewardsWithNPC(boosterTouple.NPCID);
					return;
				}
			}
			m_popupService.OpenAndCloseOthers(popup);
		}

		public void HandleArbitraryNPCUnlockDone()
		{
			UpdateRewardsInUserProfile();
			DispatchRewardsSequenceDone();
		}

		private void HandleCloseRewardsWithoutNPC()
		{
			CloseRewardsSequence();
			UpdateRewardsInUserProfile();
			DispatchRewardsSequenceDone();
		}

		/// <summary>
		/// Does not update the inventory or fire the callback itself; those follow through
		/// HandleArbitraryNPCUnlockDone. Every FSM named "Npc Unlock Dialogue FSM" receives the id,
		/// the dialog key "Found" + id, and the UnlockArbitraryNPC event.
		/// </summary>
		private void HandleCloseRewardsWithNPC(string npcId)
		{
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error(this, "null npcId");
			}
			CloseRewardsSequence();
			List<PlayMakerFSM> fsmList = PlayMakerFSM.FsmList;
			for (int i = 0; i < fsmList.Count; i++)
			{
				if (fsmList[i].FsmName == "Npc Unlock Dialogue FSM")
				{
					PlayMakerFSM fsm = fsmList[i];
					fsm.FsmVariables.FindFsmString("unlockNPC").Value = npcId;
					fsm.FsmVariables.FindFsmString("unlockNPCDialog").Value = "Found" + npcId;
					fsm.SendEvent("UnlockArbitraryNPC");
				}
			}
		}

		private void CloseRewardsSequence()
		{
			RewardsSequencePopup popup = m_popupService.GetPopup<RewardsSequencePopup>("RewardsSequencePopup");
			popup.closeEventWithoutNPC -= HandleCloseRewardsWithoutNPC;
			popup.closeEventWithNPC -= HandleCloseRewardsWithNPC;
			if (popup.isOn)
			{
				m_popupService.ClosePopup(popup);
			}
		}

		private void DispatchRewardsSequenceDone()
		{
			if (this.RewardSequenceDone == null)
			{
				LogIt.Error(this, "Wanted to announce RewardSequenceDone but no one is listening.");
			}
			else
			{
				this.RewardSequenceDone();
			}
			// Inventory analytics are logged whether or not a listener was present.
			Sony.Analytics.LogPlayerInventory();
		}

		private void UpdateRewardsInUserProfile()
		{
			RewardSystem.UpdateRewardDataInInventory(m_rewardData, m_rewardSequenceType);
		}
	}
}
