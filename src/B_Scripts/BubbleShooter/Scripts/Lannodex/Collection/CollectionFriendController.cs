/*
 * Shows a friend's collection screen that can be viewed but not edited. Start fills the header
 * from leaderboard data read from prefs, asks the Facebook service for the profile picture, caches
 * skeleton data in a coroutine and requests the friend's record from DynamoDB by the stored
 * Facebook id. HandleLoadPlayerCallback then hides the loading indicator, picks the background for
 * the friend's current location, falling back to villageLocation, and hands the record to the
 * placemat view model. GeneratePlacematPositions and GetUnlockedNpcIds build placement entries for
 * records that have no NPC positions. The back button saves prefs and returns to the Collection
 * scene.
 */
namespace QuameVio.Lannodex.Collection
{
    using Frameworks.Analytics;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;
    using BubbleShooter;

    public class CollectionFriendController : BaseCollectionController
    {
        [SerializeField]
        private Button m_backButton;

        /// <summary>
        /// Supplies the NPC ids collected through level completion; only GetUnlockedNpcIds reads
        /// it.
        /// </summary>
        [SerializeField]
        private MivilinDatabase mivilinDatabase;

        [SerializeField]
        private Text m_userName;

        [SerializeField]
        private Text m_userRank;

        [SerializeField]
        private Image m_userFBSprite;

        [SerializeField]
        private Text m_userLevel;

        /// <summary>
        /// FormerlySerializedAs keeps the reference already assigned in scenes and prefabs that
        /// stored it under the old field name.
        /// </summary>
        [FormerlySerializedAs("m_placementPresenter")]
        [SerializeField]
        private PlacematViewModel m_placematViewModel;

        [SerializeField]
        private RawImage m_backgroundRawImage;

        [SerializeField]
        private GameObject m_loadingIndicator;

        /// <summary>
        /// Leaderboard entry of the friend being viewed, read in Start; its FacebookId drives both
        /// the picture request and the DynamoDB lookup.
        /// </summary>
        private LeaderboardUserInfoData m_playerData;

        /// <summary>
        /// Resolved on every access rather than cached, so it returns whatever the singleton
        /// currently is.
        /// </summary>
        private LannodexDynamoDB m_dynamoDB { get { return LannodexDynamoDB.Instance; } }

        private void Start()
        {
            m_backButton.onClick.AddListener(HandleBackButton);

            // Reads the friend chosen before this scene loaded; every header field and both
            // requests below depend on it.
            m_playerData = LeaderboardUserInfoData.LoadDataFromPref();

            FbService.instance.GetProfilePicture(m_playerData.FacebookId, HandlePictureCallback);
            m_userName.text = m_playerData.FbUserName;
            m_userRank.text = m_playerData.Rank.ToString();
            m_userLevel.text = m_playerData.Level.ToString();

            LogIt.Warn(this, "Need to make sure we can't move friend's lannodex and decorations around!");
            StartCoroutine(CacheSkeletonDataRoutine());

            // The reply arrives in HandleLoadPlayerCallback, which hides the loading indicator
            // whether or not the load succeeded.
            m_dynamoDB.LoadPlayerById(HandleLoadPlayerCallback, m_playerData.FacebookId, true, true);
        }

        private void OnDestroy()
        {
            // Pairs with the AddListener in Start so the button keeps no handler pointing at a
            // destroyed controller.
            m_backButton.onClick.RemoveListener(HandleBackButton);
        }

        private void HandlePictureCallback(string s, Texture2D image)
        {
            if (image != null)
            {
                // Builds a sprite covering the whole texture with a centered pivot; a null image
                // leaves the current sprite as it was.
                m_userFBSprite.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(.5f, .5f));
            }
        }

        private void HandleBackButton()
        {
            // Prefs are saved before LoadLevel so the leaderboard data is written before this
            // scene goes away.
            LeaderboardUserInfoData.SavePrefForSceneChange();
            LoadingScreen.LoadLevel("Collection");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.FRIEND_COLLECTION);
        }

        private void HandleLoadPlayerCallback(bool success, bool value2, bool value3, LannodexPlayerData data)
        {
            // Hidden before the success check, so a failed load also removes the indicator and
            // leaves background and placemat unset.
            m_loadingIndicator.SetActive(false);
            if (!success || data == null)
            {
                LogIt.Error(this, "HandleLoadPlayerCallback did not succeed or has a null data");
                return;
            }
            // A location id with no database entry is replaced by villageLocation, both for the
            // lookup and on the record itself.
            var locationData = CollectionLocationDatabase.Instance.GetLocationData(data.CurrentCollectionLocationId);
            if (!locationData.HasValue)
            {
                data.CurrentCollectionLocationId = "villageLocation";
                locationData = CollectionLocationDatabase.Instance.GetLocationData("villageLocation");
            }
            // Checked again because the village lookup may also return no value, in which case the
            // background texture stays unchanged.
            if (locationData.HasValue)
            {
                const string prefabPath = "CollectionBackgrounds/";
                // Loads Resources/CollectionBackgrounds/ plus the location's TextureFilename; a
                // missing asset is only logged.
                var bgTexture = Resources.Load<Texture2D>(prefabPath + locationData.Value.TextureFilename);
                if (bgTexture == null)
                {
                    LogIt.Error(this, "null CurrentBackgroundTexture");
                }
                else
                {
                    m_backgroundRawImage.texture = bgTexture;
                }
            }

            PlacematPlayerData placematData;
            // A null or empty NPC list gets entries built from unlocked NPC ids, which carry no
            // location yet.
            if (data.placematPositions.npcs == null || data.placematPositions.npcs.Length <= 0)
            {
                // in case this is an old player, lets not null out their collection, lets populate their placematData
                LogIt.Warn(this, "Missing npc data. Probably an old player. Going to generate npc positions.");
                placematData = new PlacematPlayerData()
                               {
                                   npcs = GeneratePlacematPositions(data)
                               };
            }
            else
            {
                placematData = data.placematPositions;
            }

            // Any entry whose location is null or empty is placed in villageLocation, which covers
            // every generated entry.
            for (int i = 0; i < placematData.npcs.Length; i++)
            {
                var placement = placematData.npcs[i];
                if (string.IsNullOrEmpty(placement.location))
                {
                    placematData.npcs[i].location = "villageLocation";
                }
            }

            // allowPickingUpAndStoring is false so the friend's placemat cannot be rearranged from
            // this view.
            IPlacematModel placematModel = new CachedPlacematModel(data, allowPickingUpAndStoring: false);
            m_placematViewModel.Model = placematModel;
        }

        /// <summary>
        /// Returns one entry per unlocked NPC id with only npcId set; existing positions are
        /// returned unchanged, and null data or any exception gives an empty array. For example,
        /// unlocked ids a and b give two entries, ordered as the set enumerates them.
        /// </summary>
        private NpcPlacematData[] GeneratePlacematPositions(LannodexPlayerData data)
        {
            try
            {
                if (data == null)
                {
                    LogIt.Error(this, "GetPlacematNpcPositions received null data.");
                    return new NpcPlacematData[0];
                }

                if (data.placematPositions.npcs != null && data.placematPositions.npcs.Length > 0)
                {
                    LogIt.Error(this, "Did not generate positions because positions already existed.");
                    return data.placematPositions.npcs;
                }

                var npcIds = GetUnlockedNpcIds(data);
                var arr = new NpcPlacematData[npcIds.Count];

                int index = 0;
                foreach (string id in npcIds)
                {
                    arr[index++].npcId = id;
                }
                return arr;
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "GetPlacematNpcPositions received " + e + ": " + e.Message);
                return new NpcPlacematData[0];
            }
        }

        /// <summary>
        /// Unions the record's unlockedNPCs with the ids the database reports for
        /// highestLevelCompletedIndex + 1, so an index of 9 asks for level 10. Null or empty ids
        /// are skipped, an id already present is logged and kept once, and null data or any
        /// exception returns an empty set.
        /// </summary>
        private System.Collections.Generic.HashSet<string> GetUnlockedNpcIds(LannodexPlayerData data)
        {
            try
            {
                if (data == null)
                {
                    LogIt.Error(this, "Cannot get default placemat npc positions of a null data");
                    return new System.Collections.Generic.HashSet<string>();
                }
                System.Collections.Generic.HashSet<string> unlockedNpcIdsHashSet = data.unlockedNPCs != null
                    ? new System.Collections.Generic.HashSet<string>(data.unlockedNPCs)
                    : new System.Collections.Generic.HashSet<string>();

                int highestLevelCompleted = data.highestLevelCompletedIndex + 1;
                var collectedNpcIdsViaLevelCompletion = mivilinDatabase.GetCollectedNpcIds(highestLevelCompleted);
                if (collectedNpcIdsViaLevelCompletion == null)
                {
                    LogIt.Error(this, "null collectedNpcIdsViaLevelCompletion");
                }
                else
                {
                    for (int i = 0; i < collectedNpcIdsViaLevelCompletion.Count; i++)
                    {
                        string npcId = collectedNpcIdsViaLevelCompletion[i];
                        if (string.IsNullOrEmpty(npcId))
                        {
                            LogIt.Error(this, "Received null npcId");
                            continue;
                        }

                        bool wasAdded = unlockedNpcIdsHashSet.Add(npcId);
                        if (!wasAdded)
                        {
                            LogIt.Error(this, "Double adding npcId " + npcId);
                        }
                    }
                }
                return unlockedNpcIdsHashSet;
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "GetUnlockedNpcIds received " + e + ": " + e.Message);
                return new System.Collections.Generic.HashSet<string>();
            }
        }
    }
}
