/*
 * Runs the player's own collection scene. Awake disables the collection state machine and hides
 * the challenge HUD; Start performs level sync, localization refresh, a booster-inventory
 * timestamp hook, an in-app message request, music preload, quest reroll and the play-button check
 * before enabling the state machine again. The arrow handlers move the player's current location
 * through CollectionLocationDatabase and tell the state machine to change the background.
 * InitializeChallengesMode and CheckPlayButtonStatus react to the player reaching the last
 * playable level. Player state is read from and written to the LannodexSaveService singleton's
 * playerData.
 */
namespace QuameVio.Lannodex
{
    using BubbleShooter;
    using Frameworks.Analytics;
    using Frameworks.Localization;
    using Lannodex.Collection;
    using UnityEngine;

    public class CollectionController : BaseCollectionController
    {
        public const int MAXSMURFSONLOCATION = 30;

        [SerializeField]
        private PapaQuestService m_papaQuestService;

        [SerializeField]
        private AudioClip m_defaultMusic;

        [SerializeField]
        private CollectionHudManager m_hud;

        [SerializeField]
        private PlayMakerFSM m_collectionFSM;

        [SerializeField]
        private PlayMakerFSM m_npcUnlockDialogueFSM;

        [SerializeField]
        private ChallengeModeHUD m_challengeModeHUD;

        private LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }

        public PlayMakerFSM CollectionFSM
        {
            get { return m_collectionFSM; }
        }

        public PlayMakerFSM NpcUnlockDialogueFSM
        {
            get { return m_npcUnlockDialogueFSM; }
        }

        public CollectionHudManager hud
        {
            get { return m_hud; }
        }

        private void Awake()
        {
            // Disabled here and enabled again at the end of Start, so the state machine only runs
            // once setup has finished.
            CollectionFSM.enabled = false;
            m_challengeModeHUD.gameObject.SetActive(false);
        }

        private void Start()
        {
            LevelDatabase.SyncLevelsFromServer();
            Localization.CdnRefresh();

            // Each inventory update stamps boosterInventoryUpdatedOn with whole seconds since the
            // Unix epoch; assigning with = replaces any earlier handler.
            SaveService.playerData.boosterInventory.onInventoryUpdated =
                () => SaveService.playerData.boosterInventoryUpdatedOn = (int)(System.DateTime.UtcNow.Subtract(
                new System.DateTime(1970, 1, 1)).TotalSeconds);

            // Wrapped so that an exception from the message request is logged and the rest of
            // Start still runs.
            try
            {
                Sony.IAM.Request("iam.screen.collectionOpened");
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }

            // preload music
            GameMusicAudioClips.GetMusicForCollectionScene(HandleMusicDownload);

            m_papaQuestService.RerollPapaQuestIfNull();
            Localization.CdnRefresh();
            CheckPlayButtonStatus();
            Sony.Analytics.Funnel_event(FunnelEvents.COLLECTION_SCREEN_LOADED);
            CollectionFSM.enabled = true;

            LogCollectionSceneStats();
        }

        /// <summary>
        /// Sends one locationStats event per unlocked location with the count of NPCs placed there
        /// and their coin-bag amounts joined as text; bags holding 5 and 3 give rewardName "5 / 3 /
        /// ".
        /// </summary>
        private void LogCollectionSceneStats()
        {
            var db = CollectionLocationDatabase.Instance;
            var locations = db.GetAllUnlockedLocationIds(SaveService.playerData);

            for (int i = 0; i < locations.Count; i++)
            {
                string locationId = locations[i];
                int count = 0;
                string bagCoins = string.Empty;
                for (int j = 0; j < SaveService.playerData.placematPositions.npcs.Length; j++)
                {
                    var pos = SaveService.playerData.placematPositions.npcs[j];
                    if (pos.location == locationId)
                    {
                        count++;
                        if (pos.HasCoinBag)
                        {
                            bagCoins += pos.CoinsInBag + " / ";
                        }
                    }
                }

                var data = new System.Collections.Generic.Dictionary<string, object>();
                data.Add("amount", count);
                data.Add("itemName", locationId);
                // rewardName is left out when no NPC at that location has a coin bag.
                if (bagCoins != string.Empty)
                {
                    data.Add("rewardName", bagCoins);
                }
                Sony.Analytics.Custom_Event("locationStats", data);
            }
        }

        private void Update()
        {
            // hot-reload
            if (Input.GetKeyUp(KeyCode.R))
            {
                LoadingScreen.LoadLevel("Collection");
            }
        }

        /// <summary>
        /// The all-levels-completed popup flag is raised only the first time the player is at or
        /// past the last level; an index of 99 compares 100 with MaxLevelNumber. Below that level
        /// the shown flag is cleared so the popup can appear again later. ChallengeManager is
        /// checked in both cases, but not when SaveService is null.
        /// </summary>
        public void InitializeChallengesMode()
        {
            if (SaveService == null)
            {
                LogIt.Error("CollectionController", "Save Service is null when checking for challenges mode");
                return;
            }

            int highestLevelCompletedCurrently = SaveService.playerData.highestLevelCompletedIndex + 1;
            if (highestLevelCompletedCurrently >= MaxPlayableLevel.MaxLevelNumber)
            {
                if (!SaveService.playerData.allLevelsCompletedPopupShown)
                {
                    SaveService.playerData.allLevelsCompletedPopupShown = true;
                    // The state machine reads this bool to show the popup.
                    CollectionFSM.FsmVariables.FindFsmBool("ShowAllLevelsCompletedPopup").Value = true;
                }
            }
            else
            {
                // if the player is still playing the final level,
                // the popup is allowed to show again when the player returns to the collection scene
                SaveService.playerData.allLevelsCompletedPopupShown = false;
            }
            ChallengeManager.CheckWhichChallengeIsActive();
        }

        public void CheckPlayButtonStatus()
        {
            // this only disables the play button if the player completed the max level
            int highestLevelCompletedCurrently = SaveService.playerData.highestLevelCompletedIndex + 1;
            // This method never enables the button again.
            if (highestLevelCompletedCurrently >= MaxPlayableLevel.MaxLevelNumber)
            {
                m_hud.DisableMissionsPlayButton();
            }
        }

        public void HandleRightArrowLocationClick()
        {
            var player = SaveService.playerData;
            string currLocation = player.CurrentCollectionLocationId;
            // Unlike GetPrevLocation, this lookup also receives the player record; the event is
            // sent even when the returned id equals the current one.
            string nextLocationId = CollectionLocationDatabase.Instance.GetNextLocation(currLocation, player);
            if (nextLocationId != currLocation)
            {
                player.CurrentCollectionLocationId = nextLocationId;
            }

            CollectionFSM.SendEvent("LocationBackgroundChange");
        }

        public void HandleLeftArrowLocationClick()
        {
            var player = SaveService.playerData;
            string currLocation = player.CurrentCollectionLocationId;
            string prevLocationId = CollectionLocationDatabase.Instance.GetPrevLocation(currLocation);

            // if its null, we are already in the last available location
            if (string.IsNullOrEmpty(prevLocationId))
            {
                return;
            }

            // The event is only sent after an actual move, unlike the right-arrow handler.
            player.CurrentCollectionLocationId = prevLocationId;
            CollectionFSM.SendEvent("LocationBackgroundChange");
        }

        /// <summary>
        /// Runs from the component's context menu in the Unity editor and empties the seen and
        /// unlocked location lists on the live save data.
        /// </summary>
        [ContextMenu("Revert Location Data")]
        public void ResetLocationData()
        {
            LannodexSaveService.Instance.playerData.locationsSeenInventory.Clear();
            LannodexSaveService.Instance.playerData.UnlockedCollectionLocations.Clear();
        }

        private void HandleMusicDownload(AudioClip clip)
        {
            // Unity treats a null or destroyed clip as false, so the default music plays in that
            // case.
            AudioManager.instance.PlayBackgroundMusic(!clip ? m_defaultMusic : clip);
        }
    }
}
