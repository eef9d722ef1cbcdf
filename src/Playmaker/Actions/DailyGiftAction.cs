/*
 * Awards the daily gift when its FSM state is entered. It reads the gift day from player data and
 * shows the award popup with a box type and reward chosen for that day and the player's progress.
 * From there it either shows the calendar popup or, when the popup reports an NPC unlock, flies
 * the unlocked character onto the placemat or into the inventory before finishing. Popup events
 * drive the flow, so the action finishes from a handler rather than from OnEnter, and each handler
 * detaches itself when its popup closes. The gift streak, popup references and the animated NPC
 * are kept in fields between these callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Collection")]
    public class DailyGiftAction : CollectionAction
    {
	    /// <summary>
	    /// Position in a 7-day cycle: day 9 gives 9 % 7 = 2, and day 7 gives 0.
	    /// </summary>
	    private int giftStreak = 0;
        private int? m_dailyGiftDay;
        private DailyGiftAwardPopup m_awardPopup;
        private DailyGiftCalendarPopup m_calendarPopup;

        private PrizeBoxType m_boxType;
        private BoosterType m_reward;
        private RewardData m_rewardData;

        private MivilinUnlockPopup m_mivilinUnlockPopup;
        private CollectNpcAnimController m_mivilinAnim;
        private CinematicPopup m_dialoguePopup;

        public DailyGiftAction() { }

        public override void OnEnter()
        {
            base.OnEnter();

            giftStreak = 0;

            if (hud.IsGameLaunching) {
                Finish();
                return ;
            }

            m_dailyGiftDay = saveService.playerData.GetDailyGiftDay();

            if (m_dailyGiftDay != null)
	            giftStreak = m_dailyGiftDay.Value%7;

            if (m_dailyGiftDay != null)
            {
                // A day of zero or less awards nothing: the streak is stored as 0 and saved before
                // finishing.
                if (m_dailyGiftDay.Value <= 0) {
                  
                    SetDailyGiftSaveData(0);
                    saveService.Save(false);
                    base.Finish();

                } else {
                    OpenAwardPopup();
                }
            } else {
                base.Finish();
            }
        }

		/// <summary>
		/// Asks the reloader to look for a new gift each time the state is left.
		/// </summary>
		public override void OnExit() {
			base.OnExit();

            DailyGiftReloader.CheckForNewDailyGift( hud );
		}

        void OpenAwardPopup()
        {
            if (m_awardPopup == null)
            {
                m_awardPopup = popupService.GetPopup<DailyGiftAwardPopup>("DailyGiftAwardPopup");
                m_awardPopup.OpenEvent += HandleOpenEvent;
                m_awardPopup.CloseEvent += HandleCloseEvent;
                m_awardPopup.CancelEvent += HandleAwardCancelEvent;
                m_awardPopup.UnlockNPCEvent += HandleNPCUnlockedEvent;

                if (m_dailyGiftDay != null)
                {
                    // The box type depends on the day, and the reward depends on the box type and
                    // the player's progress.
                    m_boxType = RewardSystem.GetBoxTypeForDay(m_dailyGiftDay.Value);

                    SetReward();

                    m_awardPopup.UpdatePopupData(m_boxType, m_rewardData, m_dailyGiftDay);
                }
                popupService.OpenAndGoToFrontOfQueue(m_awardPopup);
            }
        }

        void SetReward()
        {
            // The reward tier is the number of levels completed, which is one more than the
            // zero-based highest level index.
            m_rewardData = RewardSystem.GetGiftsForRewardTier(saveService.playerData.highestLevelCompletedIndex + 1, m_boxType);

            // With missing or empty reward data, the error is logged, m_reward keeps its previous
            // value, and m_rewardData is passed to the popup as it is.
            if (m_rewardData == null || m_rewardData.boosters.Count == 0) {
                LogIt.Error("DailyGiftAction", "SetReward is missing reward data.");
                return;
            }

            m_reward = m_rewardData.boosters[0].booster;
        }

        /// <summary>
        /// The reward is credited and the day and time are stamped as soon as the popup opens, so
        /// closing or cancelling it afterwards does not undo them.
        /// </summary>
        void HandleOpenEvent()
        {
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.DAILYGIFT);
            SetDailyGiftSaveData(m_dailyGiftDay);
            saveService.Save(true);
        }

		void HandleAwardCancelEvent() {
			CloseAwardPopup();
			Finish();
		}

        void HandleCloseEvent()
        {
            CloseAwardPopup();
            OpenCalendarPopup();
        }

        /// <summary>
        /// Moves the character's animation object under the placemat's NPC parent, with that
        /// parent's layer and the Default sorting layer, so it renders with the placemat. If any of
        /// those objects is missing, it is left in place but the flight still starts.
        /// </summary>
        void HandleNPCUnlockedEvent(string npcId, CollectNpcAnimController animController)
        {
            CloseAwardPopup();

            m_mivilinAnim = animController;

            if (m_mivilinAnim != null && m_mivilinAnim.transform != null && PlacematViewModel != null && PlacematViewModel.NpcParentTransform != null)
            {
                m_mivilinAnim.transform.SetParent(PlacematViewModel.NpcParentTransform);
                m_mivilinAnim.gameObject.SetLayerForChildren(PlacematViewModel.NpcParentTransform.gameObject.layer, false);

                SpriteRenderer render = m_mivilinAnim.GetComponentInChildren<SpriteRenderer>();
                if (render != null) {
                	render.sortingLayerName = "Default";
                }
            }

            StartCoroutine(TweenAnimToPlacemat(npcId));
        }

        void CloseAwardPopup()
        {
            // Unsubscribes all four handlers attached in OpenAwardPopup, then clears the field so
            // a later OpenAwardPopup can fetch and open the popup again.
            m_awardPopup.CloseEvent -= HandleCloseEvent;
	        m_awardPopup.CancelEvent -= HandleAwardCancelEvent;
            m_awardPopup.OpenEvent -= HandleOpenEvent;
            m_awardPopup.UnlockNPCEvent -= HandleNPCUnlockedEvent;
            popupService.ClosePopup(m_awardPopup);
            m_awardPopup = null;
        }

        void OpenCalendarPopup()
        {
            m_calendarPopup = popupService.GetPopup<DailyGiftCalendarPopup>("DailyGiftCalendarPopup");
            m_calendarPopup.isProjectorUnlocked = saveService.playerData.unlockedNPCs.Contains("ProjectorDecor");
            if (m_dailyGiftDay != null)
            {
                m_calendarPopup.dailyGiftDay = m_dailyGiftDay.Value;
            }
            // Removing before adding leaves exactly one subscription of this handler, even if it
            // was still attached from an earlier open.
            m_calendarPopup.CloseEvent -= HandleCalendarCloseEvent;
            m_calendarPopup.CloseEvent += HandleCalendarCloseEvent;
            popupService.OpenAndCloseOthers(m_calendarPopup);
        }

        void HandleCalendarCloseEvent()
        {
			if( m_dailyGiftDay != null )
			{
				// The request carries the 7-day streak position and is sent only when a gift day
				// exists.
				Sony.IAM.Request( "iam.dailyGiftCollected", new Dictionary<string, string>() { { "streak", giftStreak.ToString() } }, null, "dailyGiftClosed" );
			}

            // The event name ends in the streak number, so a streak of 2 sends
            // push.dailyGiftCollected2.
            string eventToTrigger = "push.dailyGiftCollected" + giftStreak.ToString();
            SwrveComponent.Instance.SDK.NamedEvent(eventToTrigger, null);
            m_calendarPopup.CloseEvent -= HandleCalendarCloseEvent;
            popupService.ClosePopup(m_calendarPopup);
            m_calendarPopup = null;

            if (Active)
            {
                Finish();
            }
        }

        IEnumerator WaitThenFinish() {

            yield return new UnityEngine.WaitForSeconds(0.66f/2);

            Finish();

        }

		/// <summary>
		/// A null day changes nothing, and a negative day is logged but still stored. If the stored
		/// award time is later than now, nothing is stored, so moving the clock back cannot rewind
		/// the timestamp.
		/// </summary>
		static void SetDailyGiftSaveData(int? dailyGiftDay) {
            if (dailyGiftDay != null)
            {
                if (dailyGiftDay.Value < 0) {
                    LogIt.Error("DailyGiftAction", "Why are we setting a newDailyGiftStreak of " + dailyGiftDay.Value);
                }

                if (DateTimeOffset.Now < LannodexSaveService.Instance.playerData.dailyGiftLastTimeAwarded) {
                    LogIt.Error("DailyGiftAction", "Now is the future.");
                    return ;
                }

                LannodexSaveService.Instance.playerData.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
                LannodexSaveService.Instance.playerData.dailyGiftStreak = dailyGiftDay.Value;
            }
        }
			
        /// <summary>
        /// Flies the unlocked character to its destination and then records the unlock. The
        /// destination is the vacant tile nearest the screen centre that fits the character's tile
        /// size, or the Lannodex tab (filed as INVENTORY) when the grid would exceed 30 NPCs.
        /// Scroll input is disabled for the whole move.
        /// </summary>
        IEnumerator TweenAnimToPlacemat(string unlockedMivilinId)
        {
            float elapsedTime = 0.0f;
            float totalTime = 1.25f;

            MivilinData tempMivilinData;
            mivilinDatabase.TryGetData( unlockedMivilinId, out tempMivilinData );

            if (hud != null)
            {
                hud.ModifyScrollInput( false );
            }

            Vector3 startPosition = m_mivilinAnim.transform.position;
            Vector3 animOffset = Vector3.zero;

            Vector3 finalPosition = new Vector3( Screen.width/2, Screen.height/2, Camera.main.nearClipPlane );
            Vector3 endPosition = Camera.main.ScreenToWorldPoint( finalPosition );

            int2 centerTilePosition = PlacematViewModel.GetTilePosition( endPosition, tempMivilinData.tileSize );

            HashSet<int2> blockedPositions = new HashSet<int2>();
            // Tiles taken by NPCs already in the model are blocked, so the search returns only a
            // free area that fits the character's tile size.
            BasePlacematGrid.FillBlockedTilePositions( ref blockedPositions, PlacematViewModel.Model, null );
            int2? tilePosition = BasePlacematGrid.GetNearestVacantTilePosition( centerTilePosition, tempMivilinData.tileSize, PlacematViewModel.GridSize, blockedPositions );

            // With no vacant tile, the end position stays at the screen centre, and the NPC is
            // later stored at the fallback int2(0).
            if( tilePosition != null ) {
                endPosition = PlacematViewModel.GetBottomLeftAnchoredTileWorldPosition( tilePosition.Value );
			}

            // set the endPosition z to startPosition z
			endPosition.z = startPosition.z;

            string location = PlacematViewModel.LocationId;

            // Counts the new character too, so 30 NPCs already on the grid make 31 and send it to
            // the inventory.
            int npcsAlreadyOnGrid = PlacematViewModel.GetNpcsCountOnGrid() + 1;

			if (npcsAlreadyOnGrid <= 30) {
				Vector3 startScale = m_mivilinAnim.transform.localScale;
				// Scale grows to 1.57 times the start and ends at 0.57 times it: a start scale of
				// 1 peaks at 1.57 and settles at 0.57.
				Vector3 targetScale = .57f * startScale;
				Vector3 maxScale = startScale + targetScale;

				while (elapsedTime < totalTime)
				{
					// With totalTime 1.25, the growth takes the first 0.4167 seconds with ease-out
					// and the shrink takes the remaining 0.8333 seconds with ease-in, while the
					// position moves linearly over the full 1.25 seconds.
					if (elapsedTime < (0.33333334f * totalTime))
					{
						float time = 0.33333334f * totalTime;
						float t = Interpolate.EaseOutQuad(0f, 1f, elapsedTime, time);
						m_mivilinAnim.transform.localScale = Vector3.Lerp(startScale, maxScale, t);
					}
					else
					{
						float time = 0.6666667f * totalTime;
						float currentTime = (elapsedTime - (0.33333334f * totalTime));
						float t = Interpolate.EaseInQuad(0f, 1f, currentTime, time);
						m_mivilinAnim.transform.localScale = Vector3.Lerp(maxScale, targetScale, t);
					}

					float moveT = Interpolate.Linear(0f, 1f, elapsedTime, totalTime);
					Vector3 updatedPosition = Vector3.Lerp(startPosition, endPosition, moveT) + animOffset;
					m_mivilinAnim.transform.localPosition = updatedPosition;

					elapsedTime += Time.deltaTime;
					yield return null;
				}

				m_mivilinAnim.transform.position = (endPosition + animOffset);

				// One more frame passes before the animation object is destroyed; m_mivilinAnim is
				// null afterwards, so the later AddNpcToPlacemat call receives null in this
				// branch.
				yield return null;

				UnityEngine.Object.Destroy( m_mivilinAnim.gameObject );
				m_mivilinAnim = null;
			} else {

				// Moves to the Lannodex tab in 1 second while shrinking to 0.01 in 0.8 seconds;
				// only the move is awaited.
				Tween customTween = m_mivilinAnim.transform.DOMove(PanesController.GetTransformOfLannodexTab().position, 1f);
				m_mivilinAnim.transform.DOScale(0.01f, 0.8f);
				customTween.easePeriod = 1f;
				customTween.easeOvershootOrAmplitude = 1f;

				location = "INVENTORY";

				yield return customTween.WaitForCompletion();
			}

            // Adds the id only if it is absent, so unlockedNPCs keeps no duplicates.
            if (!saveService.playerData.unlockedNPCs.Contains( unlockedMivilinId )) {
                saveService.playerData.unlockedNPCs.Add( unlockedMivilinId );
            }
		
            if (unlockedMivilinId != "Smurfette")
            {
                string mivilinName = mivilinDatabase.GetLocalizedName(unlockedMivilinId);
                TransactionalManager.instance.SendNotifications( global::TransactionalManager.NotificationType.MivilinUnlocked, null, mivilinName );
            }

            if (hud != null)
            {
                hud.ModifyScrollInput( true );
            }

			NpcPlacematData[] currentNpcs = PlacematViewModel.Model.Npcs;

			AddNpcToPlacemat(unlockedMivilinId , unlockedMivilinId, location, tilePosition != null ? tilePosition.Value : new int2(0), currentNpcs, m_mivilinAnim);

			yield return new UnityEngine.WaitForSeconds(0.5f);

            // This character also sets its unlock flag, saves, and plays the FoundLily dialogue,
            // which finishes the action later; all other characters finish here.
            if (unlockedMivilinId == "LilyMivilin") {
                saveService.playerData.mivilinLilyUnlocked = true;
                saveService.Save(true);
                OpenDialogueSequence("FoundLily");
            } else {
                Finish();
            }
        }

        /// <summary>
        /// Adds a new placemat entry or moves an existing one. A new id gets a copy of the array
        /// one element longer (or a one-element array when null) with the new data last. For an
        /// existing id, the first matching entry's tile and location are updated in place. In both
        /// cases a view is created and the array is written back to the model.
        /// </summary>
        void AddNpcToPlacemat(string uniqueNpcId, string npcId, string locationId, int2 tilePosition, NpcPlacematData[] npcs, CollectNpcAnimController animController)
		{
			if (!ModelContainsId( uniqueNpcId, npcs ) ) {

				NpcPlacematData[] updatedNpcs;

				if (npcs == null) {
					updatedNpcs = new NpcPlacematData[1];
				} else {
					updatedNpcs = new NpcPlacematData[npcs.Length+1];
					npcs.CopyTo( updatedNpcs, 0 );
				}

				NpcPlacematData newData = new NpcPlacematData(uniqueNpcId, npcId, locationId, tilePosition);
                PlacematViewModel.CreateNpc( newData, animController );
              
                updatedNpcs[updatedNpcs.Length-1] = newData;
                PlacematViewModel.Model.Npcs = updatedNpcs;

			} else {

            	MivilinData data;
                mivilinDatabase.TryGetData( npcId, out data );

                if( npcs != null ) {

                	for (int i = 0; i < npcs.Length; i++)
                    {
                		if (npcs[i].uniqueNpcId == uniqueNpcId)
                		{
                			npcs[i].tilePosition = tilePosition;
							npcs[i].location = locationId;
                            PlacematViewModel.CreateNpc( npcs[i], animController );
                			PlacematViewModel.Model.Npcs = npcs;
                            return;
                		}
					}

                }

			}
		}

        /// <summary>
        /// Linear scan by uniqueNpcId; a null array returns false.
        /// </summary>
        bool ModelContainsId(string idToCheck, NpcPlacematData[] npcs)
        {
            if (npcs == null) {
                return false;
            }

            for (int i = 0; i < npcs.Length; ++i)
			{
				if (npcs[i].uniqueNpcId == idToCheck)
				{
					return true;
				}
			}


            return false;
        }

        void OpenDialogueSequence(string cinematicId)
        {

            CinematicData cData = cinematicDatabase.GetCinematicData(cinematicId);

            // A missing cinematic is logged and the action finishes without a dialogue.
            if (cData == null) {
                LogIt.Error("DailyGiftAction", "Dialogue sequence not found for :" + cinematicId);
                Finish();
                return;
            }

            m_dialoguePopup = popupService.GetPopup<CinematicPopup>("CinematicPopup");
            m_dialoguePopup.DoneEvent += HandleDoneEvent;
            m_dialoguePopup.RunCinematic( cData );
            popupService.OpenAndCloseOthers(m_dialoguePopup);
        }

        void HandleDoneEvent()
        {
            m_dialoguePopup.DoneEvent -= HandleDoneEvent;
            popupService.ClosePopup(m_dialoguePopup);

            StartCoroutine( WaitThenFinish() );
        }
    }
}
