/*
 * Shows a timed location-sale button. Awake hides the art, then Start launches two loops that run
 * while the object stays active in the hierarchy. One re-checks the sale conditions every quarter
 * second, toggling visibility and refreshing the countdown label. The other, every five minutes,
 * looks up a message for the lowest-level location the player has not unlocked. A click requests
 * the in-app message for the player's sale location, and a fulfilled location-pack product ends
 * the sale by moving its end time to the current server time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using QuameVio.Purchasing;
using SwrveUnity.Messaging;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using System;
using QuameVio.BubbleShooter;
using UnityEngine.Serialization;

namespace QuameVio.Lannodex
{
    public class IamLocationSaleButton : MonoBehaviour
    {
        [SerializeField] private RectTransform m_artParent = null;
        [SerializeField] private Button m_saleButton = null;

        [FormerlySerializedAs("timerLabel")]
        [SerializeField] private Text m_timerLabel = null;

        private bool m_alreadyLoggedNoIamReady;


        #region Coroutine WaitForSeconds

        /// <summary>
        /// Cached so every loop iteration reuses one WaitForSeconds object instead of allocating a
        /// new one per yield. The properties below create them on first read; five minutes is 5 *
        /// 60 = 300 seconds.
        /// </summary>
        private WaitForSeconds m_waitForFiveMinutesBackingField;
        private WaitForSeconds m_waitForQuarterSecondBackingField;

        private WaitForSeconds WaitForFiveMinutes
        {
            get
            {
                if (m_waitForFiveMinutesBackingField == null)
                    m_waitForFiveMinutesBackingField = new WaitForSeconds(5 * 60f); // (seconds * minutes)
                return m_waitForFiveMinutesBackingField; 
            }
        }

        private WaitForSeconds WaitForQuarterSecond
        {
            get
            {
                if (m_waitForQuarterSecondBackingField == null)
                    m_waitForQuarterSecondBackingField = new WaitForSeconds(0.25f);
                return m_waitForQuarterSecondBackingField;
            }
        }

        #endregion

        /// <summary>
        /// Reads true only when the art parent exists and is active in the hierarchy, so an
        /// inactive ancestor also makes it false. The setter toggles only the art object's own
        /// active flag, and it logs rather than throws when that object is missing.
        /// </summary>
        private bool IsVisible
        {
            get
            { return m_artParent != null && m_artParent.gameObject != null && m_artParent.gameObject.activeInHierarchy; }
            set
            {
                if (m_artParent == null || m_artParent.gameObject == null)
                {
                    LogIt.Error(this, "Cannoot set IsVisible to " + value + " on a null m_artParent or m_artParent.gameObject.");
                    return;
                }
                m_artParent.gameObject.SetActive(value);
            }
        }

        void Awake()
        {
            // Default to off until ready to come on
            IsVisible = false;
        }

        /// <summary>
        /// Start runs once, and deactivating a GameObject stops its coroutines, so re-enabling this
        /// object does not restart either loop.
        /// </summary>
        void Start()
        {
            StartCoroutine(UpdateSaleButtonUiRoutine());
            StartCoroutine(PreloadNextSaleRoutine());
        }

        /// <summary>
        /// Runs once immediately and then every five minutes. When a next location exists, it calls
        /// GetBaseMessage with that id and logs whether a message came back.
        /// </summary>
        IEnumerator PreloadNextSaleRoutine()
        {
            while (gameObject.activeInHierarchy)
            {
                string nextIamTrigger = GetNextIamTriggerString();
                if (!string.IsNullOrEmpty(nextIamTrigger))
                {
                    SwrveBaseMessage locationSale = SwrveComponent.Instance.SDK.GetBaseMessage(nextIamTrigger);
                    bool saleIsReady = locationSale != null;

                    LogIt.Log(this, "Attempted to preload location sale " + nextIamTrigger + ". saleIsReady: " + saleIsReady);
                }

                yield return WaitForFiveMinutes;
            }
        }

        /// <summary>
        /// Sorts locations by ascending RequiredLevelNumber and returns the id of the first one
        /// with a non-empty id, a level above zero and no entry in the unlocked list. Without
        /// player data, every such location counts as locked. Example: levels 0, 5 (unlocked) and
        /// 12 skip 0, pass over 5 and return the level-12 id.
        /// </summary>
        string GetNextIamTriggerString()
        {
            CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance == null ? null : CollectionLocationDatabase.Instance.GetAllLocations();
            if (allLocations == null)
                return null;

            List<CollectionLocationData> allLocationsList = new List<CollectionLocationData>(allLocations);
            allLocationsList.Sort(LocationSorter);

            LannodexPlayerData lannodexPlayerData = LannodexSaveService.Instance == null ? null : LannodexSaveService.Instance.playerData;
            List<string> unlockedLocations = lannodexPlayerData == null ? null : lannodexPlayerData.UnlockedCollectionLocations;

            for (int i = 0; i < allLocationsList.Count; ++i)
            {
                CollectionLocationData location = allLocationsList[i];
                string locationId = location.Id;
                
                int levelNumber = allLocationsList[i].RequiredLevelNumber;

                if (string.IsNullOrEmpty(locationId) || levelNumber <= 0)
                    continue;

                if (unlockedLocations == null || !unlockedLocations.Contains(locationId))
                    return locationId;
            }

            // The player has naturally unlocked all locations
            return null;
        }

        int LocationSorter(CollectionLocationData x, CollectionLocationData y)
        {
            return x.RequiredLevelNumber - y.RequiredLevelNumber;
        }

        /// <summary>
        /// The do-while makes at least one pass before activeInHierarchy is tested again.
        /// </summary>
        IEnumerator UpdateSaleButtonUiRoutine()
        {
            LogIt.Garth(this, "UpdateSaleButtonUiRoutine starting");
            if (!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Cannot run UpdateSaleButtonUiRoutine on an inactive gameObject");
                yield break; // outta here
            }

            do
            {
                // Recomputed every quarter second, so a change in any condition in
                // GetShouldWeShowSale, such as losing the network, shows or hides the button
                // within about 0.25 s.
                IsVisible = GetShouldWeShowSale();
                if (IsVisible)
                {
                    UpdateTimerText();
                }
               
                yield return WaitForQuarterSecond;
            }
            while (gameObject.activeInHierarchy);
            LogIt.Garth(this, "Ending UpdateSaleButtonUiRoutine");
        }

        /// <summary>
        /// NewLocationSaleEndTime holds DateTime ticks and is compared with server time. A past end
        /// time is clamped to zero so the label never shows a negative span; an end 90 seconds
        /// ahead passes a 90-second span to ToColonSeparatedString.
        /// </summary>
        void UpdateTimerText()
        {
            if (m_timerLabel == null)
            {
                LogIt.Error(this, "UpdateTimerText has no Text to update.");
                return;
            }

            LannodexPlayerData playerData = LannodexSaveService.Instance == null ? null : LannodexSaveService.Instance.playerData;
            if (playerData == null)
            {
                LogIt.Error(this, "Cannot UpdateTimerText without playerData");
                m_timerLabel.text = string.Empty;
                return;
            }

            DateTime currentDateTime = ServerTime.GetCurrentServerDateTime();
            DateTime saleEndTime = new DateTime(playerData.NewLocationSaleEndTime);

            TimeSpan timeToEnd = saleEndTime - currentDateTime;
            if (timeToEnd < TimeSpan.Zero)
                timeToEnd = TimeSpan.Zero;

            m_timerLabel.text = timeToEnd.ToColonSeparatedString();
        }

        /// <summary>
        /// Any failed check returns false. The checks require loaded constants, network
        /// reachability, a user not under thirteen, purchases enabled, player data with a sale
        /// location id, an initialised SDK, a trigger string and a message for it.
        /// </summary>
        bool GetShouldWeShowSale()
        {
            if (!GameConstants.ConstantsLoaded)
                return false;

            // Don't broadcast a sale at a net-less time
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return false; // @VIS-765

            // Don't show Sales for under 13 Noobs
            if (CoppaCompliance.underThirteen)
                return false;

            // The player has IAPs disabled
            if (!PurchaseService.Instance.PurchaseEnabled())
            {
                return false;
            }

            // Get the necessary data
            LannodexPlayerData playerData = LannodexSaveService.Instance == null ? null : LannodexSaveService.Instance.playerData;
            if (playerData == null)
                return false;

            string playerIdForSale = playerData.NewLocationIdForSale;
            if (string.IsNullOrEmpty(playerIdForSale))
                return false;

            // Don't show the sale if Swrve is not ready
            if (SwrveComponent.Instance == null || SwrveComponent.Instance.SDK == null)
            {
                LogIt.Garth(this, "No sale because Swrve is not initialized.");
                return false;
            }
            string iamTrigger = GetIamTriggerString();
            if (string.IsNullOrEmpty(iamTrigger))
            {
                return false;
            }

            SwrveBaseMessage locationSale = SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger);
            if (locationSale == null)
            {
                m_alreadyLoggedNoIamReady=true;
                return false;
            }

            DateTime saleEndTime = new DateTime(playerData.NewLocationSaleEndTime);
            DateTime currentDateTime = ServerTime.GetCurrentServerDateTime();

            // Inclusive, so the sale still shows at the exact end tick. Once OnSalePurchased sets
            // the end to now, the next quarter-second check falls after it and hides the button.
            bool isBeforeEndTime = currentDateTime <= saleEndTime;

            return isBeforeEndTime;
        }

        void OnSalePurchased(UnityEngine.Purchasing.Product p)
        {
            // Make sure the product info is present
			if (p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                LogIt.Error(this, "Unexpected missing product info.");
                return;
            }

            string productId = p.definition.id;
            // Contains is case-sensitive, so only these three spellings count. Every other
            // fulfilled product is ignored.
            if (!productId.Contains("locationpack")
                && !productId.Contains("locationPack")
                && !productId.Contains("LocationPack"))
            {
                // Not what we care about
                return;
            }

			// Writing the current server ticks drives both the timer, which then shows zero, and
			// GetShouldWeShowSale, which then returns false.
			LannodexPlayerData playerData = LannodexSaveService.Instance == null ? null : LannodexSaveService.Instance.playerData;
            if (playerData == null)
            {
                LogIt.Error(this, "Could not end new location sale. Missing playerData.");
                return;
            }

            // End the sale by setting its end time to now
            playerData.NewLocationSaleEndTime = ServerTime.GetCurrentServerDateTime().Ticks;
        }

        /// <summary>
        /// Paired with OnDisable so each enable adds one handler and each disable removes it. If
        /// PurchaseService.Instance is null at enable time, purchases go unheard until the next
        /// enable.
        /// </summary>
        void OnEnable()
        {
            if (PurchaseService.Instance == null)
            {
                LogIt.Error(this, "null PurchaseService.Instance");
            }
            else
            {
                PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
            }


            if (m_saleButton == null)
            {
                LogIt.Error(this, "null m_saleButton");
            }
            else
            {
                m_saleButton.onClick.AddListener(HandleSaleButtonClicked);
            }

        }

        void OnDisable()
        {
            if (PurchaseService.Instance != null)
            {
                PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
            }

            if (m_saleButton != null)
            {
                m_saleButton.onClick.RemoveListener(HandleSaleButtonClicked);
            }
        }

        /// <summary>
        /// Ignored while the loading screen is up. The request's tag uses the same saleButton-
        /// prefix and sale location id as GetIamTriggerString.
        /// </summary>
        void HandleSaleButtonClicked()
        {
            if (LoadingScreen.isLoading)
                return;

            string iamTrigger = GetIamTriggerString();
            if (string.IsNullOrEmpty(iamTrigger))
                LogIt.Error(this, "missing iamTrigger");
            else
                Sony.IAM.Request(iamTrigger, null, null, "saleButton-"+ LannodexSaveService.Instance.playerData.NewLocationIdForSale);
        }

        /// <summary>
        /// Shared by the visibility check and the click handler. It returns "iam.saleButton-"
        /// followed by NewLocationIdForSale, so an id of forest gives iam.saleButton-forest. It
        /// returns null with a log when the player data or that id is missing.
        /// </summary>
        private static string GetIamTriggerString()
        {
            if (LannodexSaveService.Instance == null || LannodexSaveService.Instance.playerData == null)
            {
                LogIt.Warn("IamLocationSaleButton", "Missing playerData");
                return null;
            }
            if (string.IsNullOrEmpty(LannodexSaveService.Instance.playerData.NewLocationIdForSale))
            {
                LogIt.Log("IamLocationSaleButton", "No NewLocationIdForSale");
                return null;
            }
            return "iam.saleButton-" + LannodexSaveService.Instance.playerData.NewLocationIdForSale;
        }
    }
}
