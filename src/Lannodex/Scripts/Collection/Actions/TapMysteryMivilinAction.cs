/*
 * Runs as a PlayMaker state action that unlocks one mivilin. It resolves the id from a forced
 * value, from the pending award in save data, or from the current mission, and checks the level
 * requirement. A gift box then pops a random reward; anything else opens the unlock popup. When
 * that popup closes, a coroutine moves the loaded animation onto the placemat grid, or flies it to
 * a tab and stores it in inventory when the grid is full, then records the unlock, saves and
 * finishes the action. The HUD stays non-interactive from entry until exit.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;
using HutongGames.PlayMaker;
using JetBrains.Annotations;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    [PublicAPI]
    public class TapMysteryMivilinAction : CollectionAction
    {
        #region Data

        /// <summary>
        /// Capacity is checked in TweenAnimToPlacemat against the count including the newly
        /// unlocked one. With 29 already on the grid, the new one makes 30 and is placed; with 30
        /// it makes 31 and goes to inventory.
        /// </summary>
        private const int MaxNpcsOnGrid = 30;

        /// <summary>
        /// When set, the id comes from m_forcedMivilinId or, if that is empty, from the dialogue
        /// FSM's unlockNPC string, instead of from save data.
        /// </summary>
        public bool m_forceToUnlockMivilin;
        public string m_forcedMivilinId;
        /// <summary>
        /// Filled by the popup's NpcLoadedEvent and dereferenced in TweenAnimToPlacemat, so it must
        /// arrive before the popup closes.
        /// </summary>
        private ICollectionAnimationController m_mivilinAnim;
        private MivilinUnlockPopup m_mivilinUnlockPopup;

        #endregion Data

        #region FsmStateAction Methods

        public override void OnEnter()
        {
            base.OnEnter();
            // Blocks HUD input for the whole unlock sequence; OnExit restores it.
            collectionController.hud.isInteractable = false;
            HandleProgressbarCompletedEvent();
        }

        public override void OnExit()
        {
            // A forced unlock that matches the pending mission award counts as that award. The
            // pending id is cleared so later reads of missionNpcNotYetAwarded no longer return it.
            if (m_forceToUnlockMivilin && !string.IsNullOrEmpty(m_forcedMivilinId) && m_forcedMivilinId == saveService.playerData.missionNpcNotYetAwarded)
            {
                saveService.playerData.missionNpcNotYetAwarded = null;
            }
            // Clearing this makes the next forced GetUnlockedMivilinId call read the dialogue FSM
            // variable again instead of reusing this id.
            m_forcedMivilinId = string.Empty;
            collectionController.hud.isInteractable = true;
            base.OnExit();
        }

        #endregion FsmStateAction Methods

        #region Private Methods

        /// <summary>
        /// Resolves the id and branches. Ids known to NpcExists below their required level finish
        /// the action at once. Gift boxes show a reward whose completion callback is Finish.
        /// Everything else opens the unlock popup, whose close event drives the rest of the
        /// sequence.
        /// </summary>
        private void HandleProgressbarCompletedEvent()
        {
            string unlockedMivilinId = GetUnlockedMivilinId();
            if (string.IsNullOrEmpty(unlockedMivilinId))
            {
                LogIt.Error(this, "missing unlockedMivilinID");
            }

            MivilinData mivilinData;
            mivilinDatabase.TryGetData(unlockedMivilinId, out mivilinData);

            if (mivilinDatabase.NpcExists(unlockedMivilinId))
            {
                // Level numbers are one-based while the index is zero-based: completed index 4
                // gives level 5, which passes a requirement of 5 but fails one of 6.
                int currentLevelNumber = saveService.playerData.highestLevelCompletedIndex + 1;
                if (currentLevelNumber < mivilinData.requiredLevelNumberCompleted)
                {
                    LogIt.Error(this, "Can't unlock " + unlockedMivilinId + " as the player has not reached the required level.");
                    Finish();
                    return;
                }
            }

            if (mivilinData.npcType == NpcType.GOLDENGIFTBOX)
            {
                // The reward is drawn at random by weight from the one listed pool, given the
                // highest completed level index.
                RewardData reward = RewardSystem.GetWeightedRandomRewardFromPools(saveService.playerData.highestLevelCompletedIndex, new int[] { 8 });
                hud.rewardSequenceHud.PopRewards(reward, RewardSequenceType.MISSION, mivilinData.bubbleIconName, false, Finish);
            }
            else
            {
                LogIt.Log(Time.frameCount + " TapMysteryMivilinAction is running for unlockedMivilinId " + unlockedMivilinId);
                m_mivilinUnlockPopup = popupService.GetPopup<MivilinUnlockPopup>("MivilinUnlockPopup");
                // Removing before adding keeps a single subscription when the popup instance
                // returned by the service is reused across runs.
                m_mivilinUnlockPopup.CloseEvent -= HandleCloseEvent;
                m_mivilinUnlockPopup.CloseEvent += HandleCloseEvent;
                m_mivilinUnlockPopup.NpcLoadedEvent -= HandleNpcLoadedEvent;
                m_mivilinUnlockPopup.NpcLoadedEvent += HandleNpcLoadedEvent;
                m_mivilinUnlockPopup.InitializePopup(unlockedMivilinId);
                m_mivilinUnlockPopup.SetOriginPoint(hud.MissionGoalRef.transform);
                // Opening closes other popups. From here the action waits for NpcLoadedEvent and
                // then CloseEvent.
                popupService.OpenAndCloseOthers(m_mivilinUnlockPopup);
            }
        }

        /// <summary>
        /// Id precedence is: forced id, then the pending missionNpcNotYetAwarded, then the current
        /// mission's unlocksMivilinId. Returns null with an error log when the chosen source is
        /// empty. It is called several times per run, so its answer must stay the same until the
        /// pending id is cleared.
        /// </summary>
        private string GetUnlockedMivilinId()
        {
            if (m_forceToUnlockMivilin)
            {
                if (string.IsNullOrEmpty(m_forcedMivilinId))
                {
                    m_forcedMivilinId = collectionController.NpcUnlockDialogueFSM.FsmVariables.FindFsmString("unlockNPC").Value;
                }
                if (string.IsNullOrEmpty(m_forcedMivilinId))
                {
                    LogIt.Error("TapMysteryMivilinAction", "You have selected to force unlock a mivilin but the mivilin ID is invalid or empty. Please enter a correct ID");
                    return null;
                }
                return m_forcedMivilinId;
            }

            if (!string.IsNullOrEmpty(saveService.playerData.missionNpcNotYetAwarded))
            {
                return saveService.playerData.missionNpcNotYetAwarded;
            }

            LogIt.Error("TapMysteryMivilinAction", "How are we trying to unlock an npc after both the force and missionNpcNotYetAwarded?");

            if (missionService == null)
            {
                LogIt.Error("TapMysteryMivilinAction", "null missionService");
                return null;
            }

            MissionInfo currentMission = missionService.GetCurrentMissionInfo();
            if (currentMission == null)
            {
                LogIt.Error("TapMysteryMivilinAction", "null currentMission");
                return null;
            }

            string unlockedNpcId = currentMission.unlocksMivilinId;
            if (string.IsNullOrEmpty(unlockedNpcId))
            {
                LogIt.Error("TapMysteryMivilinAction", "null or empty unlockedNpcId");
                return null;
            }
            return unlockedNpcId;
        }

        private void HandleNpcLoadedEvent(ICollectionAnimationController animController)
        {
            // Unsubscribes itself so only the first loaded animation is kept for this run.
            m_mivilinUnlockPopup.NpcLoadedEvent -= HandleNpcLoadedEvent;
            m_mivilinAnim = animController;
        }

        /// <summary>
        /// Closes and forgets the popup, starts the placemat coroutine, refreshes the badge
        /// matching the npc type and clears the pending mission award once it is handled.
        /// </summary>
        private void HandleCloseEvent()
        {
            if (m_mivilinUnlockPopup == null)
            {
                LogIt.Error(this, "How can we close a null popup?");
            }
            else
            {
                m_mivilinUnlockPopup.CloseEvent -= HandleCloseEvent;
                if (popupService == null)
                {
                    LogIt.Error(this, "null popupService");
                }
                else
                {
                    popupService.ClosePopup(m_mivilinUnlockPopup);
                }
                m_mivilinUnlockPopup = null;
            }

            // Order matters: StartCoroutine runs TweenAnimToPlacemat synchronously up to its first
            // yield, so it reads the id before the pending award is cleared below.
            StartCoroutine(TweenAnimToPlacemat());

            string unlockedMivilinId = GetUnlockedMivilinId();
            NpcType npcType = mivilinDatabase.GetNpcType(unlockedMivilinId);
            if (npcType == NpcType.DECORATION)
            {
                PanesController.RefreshDecorationsBadge();
            }
            else if (npcType == NpcType.MIVILIN)
            {
                PanesController.RefreshLannodexBadge();
            }

            // Only a pending award equal to this id is cleared and saved, so a forced unlock of a
            // different id leaves it in place.
            if (saveService != null && saveService.playerData != null && !string.IsNullOrEmpty(unlockedMivilinId) && unlockedMivilinId == saveService.playerData.missionNpcNotYetAwarded)
            {
                saveService.playerData.missionNpcNotYetAwarded = null;
                saveService.Save(false);
            }
        }

        /// <summary>
        /// Places the id on the grid or in inventory and adds it to unlockedNPCs without
        /// duplicates. It then notifies or sets a save flag, saves, waits half a second, logs a
        /// funnel event and finishes the action.
        /// </summary>
        private IEnumerator TweenAnimToPlacemat()
        {
            string unlockedMivilinId = GetUnlockedMivilinId();
            if (string.IsNullOrEmpty(unlockedMivilinId))
            {
                LogIt.Error(this, "Cannot TweenAnimToPlacemat of a null or empty unlockedMivilinId");
                Finish();
                yield break;
            }

            int npcsAlreadyOnGrid = PlacematViewModel.GetNpcsCountOnGrid();
            // Counts the one being added.
            npcsAlreadyOnGrid++;

            if (npcsAlreadyOnGrid <= MaxNpcsOnGrid)
            {
                MivilinData tempMivilinData;
                if (mivilinDatabase.TryGetData(unlockedMivilinId, out tempMivilinData))
                {
                    CollectNpcAnimController npcAnimController = null;
                    if (tempMivilinData.npcType == NpcType.DECORATION)
                    {
                        // For decorations, the first child of the loaded animation object is
                        // destroyed and no animation controller is passed on.
                        if (m_mivilinAnim.transform.childCount > 0)
                        {
                            Transform child = m_mivilinAnim.transform.GetChild(0);
                            if (child != null)
                            {
                                UnityEngine.Object.Destroy(child.gameObject);
                            }
                        }
                    }
                    else if (tempMivilinData.npcType == NpcType.MIVILIN)
                    {
                        npcAnimController = m_mivilinAnim as CollectNpcAnimController;
                    }
                    yield return StartCoroutine(PanesController.TweenAnimToPlacemat(unlockedMivilinId, npcAnimController));
                }
            }
            else
            {
                NpcType npcType = mivilinDatabase.GetNpcType(unlockedMivilinId);
                // Full grid: non-mivilin types fly to the decorations tab and mivilins to the
                // collection tab. The move takes 1 second while the scale shrinks to 0.01 over 0.8
                // seconds.
                Vector3 targetTweenPosition = npcType != NpcType.MIVILIN
                    ? PanesController.GetTransformOfDecorationsTab().position
                    : PanesController.GetTransformOfLannodexTab().position;
                Tween customTween = m_mivilinAnim.transform.DOMove(targetTweenPosition, 1f, false);
                m_mivilinAnim.transform.DOScale(0.01f, 0.8f);
                string locationId = "INVENTORY";
                // Waits only for the move tween; the shorter scale tween has already ended by
                // then.
                yield return customTween.WaitForCompletion();
                NpcPlacematData[] currentNpcs = PlacematViewModel.Model.Npcs;
                // The id serves as both unique id and npc id, stored at tile (0,0) of the
                // inventory location.
                AddNpcToPlacemat(unlockedMivilinId, unlockedMivilinId, locationId, int2.zero, currentNpcs, m_mivilinAnim as CollectNpcAnimController);
            }

            if (!saveService.playerData.unlockedNPCs.Contains(unlockedMivilinId))
            {
                saveService.playerData.unlockedNPCs.Add(unlockedMivilinId);
            }

            // One specific id skips the unlock notification and instead sets a first-time flag in
            // save data.
            if (unlockedMivilinId != "Smurfette")
            {
                string localizedName = mivilinDatabase.GetLocalizedName(unlockedMivilinId);
                TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.MivilinUnlocked, null, localizedName);
            }
            else
            {
                saveService.playerData.smurfetteFtueLevelPlayed = true;
            }

            saveService.Save(false);
            // The pause comes after saving and before the analytics event and Finish.
            yield return new WaitForSeconds(0.5f);
            Sony.Analytics.Funnel_event(FunnelEvents.UNLOCKEDSMURF_PLACED);
            Finish();
        }

        /// <summary>
        /// Adds the npc to the placemat model. A new id gets a copy of the array one slot longer
        /// with the new entry last; for example, 3 entries become 4 with the new one at index 3. An
        /// existing id has its tile and location overwritten in place. Either way CreateNpc is
        /// called with the animation controller before the model's array is reassigned.
        /// </summary>
        private void AddNpcToPlacemat(string uniqueNpcId, string npcId, string locationId, int2 tilePosition, NpcPlacematData[] npcs, CollectNpcAnimController animController)
        {
            if (!ModelContainsId(uniqueNpcId, npcs))
            {
                NpcPlacematData[] newNpcs;
                if (npcs == null)
                {
                    // A null array is treated as empty.
                    newNpcs = new NpcPlacematData[1];
                }
                else
                {
                    newNpcs = new NpcPlacematData[npcs.Length + 1];
                    npcs.CopyTo(newNpcs, 0);
                }
                NpcPlacematData newNpc = new NpcPlacematData(uniqueNpcId, npcId, locationId, tilePosition);
                PlacematViewModel.CreateNpc(newNpc, animController);
                newNpcs[newNpcs.Length - 1] = newNpc;
                PlacematViewModel.Model.Npcs = newNpcs;
                return;
            }

            MivilinData mivilinData;
            mivilinDatabase.TryGetData(npcId, out mivilinData);

            if (npcs != null)
            {
                for (int i = 0; i < npcs.Length; i++)
                {
                    if (npcs[i].uniqueNpcId == uniqueNpcId)
                    {
                        npcs[i].tilePosition = tilePosition;
                        npcs[i].location = locationId;
                        PlacematViewModel.CreateNpc(npcs[i], animController);
                        PlacematViewModel.Model.Npcs = npcs;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by uniqueNpcId; a null array contains no ids.
        /// </summary>
        private bool ModelContainsId(string idToCheck, NpcPlacematData[] npcs)
        {
            if (npcs == null)
            {
                return false;
            }
            for (int i = 0; i < npcs.Length; i++)
            {
                if (npcs[i].uniqueNpcId == idToCheck)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Private Methods
    }
}
