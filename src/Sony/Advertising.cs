/*
 * Keeps one shared AdMob rewarded video loaded and decides when the game may show it. Init must
 * run first, since every static member goes through the stored instance.
 * SetDisplayRulesAndInitRewardedVideo then starts a coroutine that waits for save data, install
 * age and level. After that it repeatedly requests an ad whenever none is loaded or in flight,
 * subject to a daily view cap and a cooldown. Game code checks IsVideoReadyAndAvailable for a
 * placement, then calls ShowRewardedVideo. AdMob events move rewardedAdState, which the loading
 * loops poll, and the rewarded event writes view time and count into player save data.
 */
using System;
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using QuameVio.Lannodex;

namespace Sony
{
    // Handles rewarded video ads and whether the user may view them.
    public class Advertising : MonoBehaviour
    {
        /// <summary>
        /// Replaced on every ShowRewardedVideo after ClearCallbacks, so only the current show's
        /// handler runs; it is invoked three frames after AdMob reports the close.
        /// </summary>
        private Action onRewardedAdClosed;
        /// <summary>
        /// Invoked from the rewarded event before the view timestamps are saved.
        /// </summary>
        private Action onRewardedAdWatched;
        private AdDisplayRules adDisplayRules;
        /// <summary>
        /// Placement of the most recent show; it picks which cooldown the reward updates and is
        /// tagged on every analytics event, including later load and fail events.
        /// </summary>
        private AdLocation adLocation;

        /// <summary>
        /// Shared by both loading coroutines and the AdMob handlers: UNLOADED lets a loop start a
        /// request, LOADING means a request is out, LOADED means ready to show; load failure or
        /// close sets it back to UNLOADED.
        /// </summary>
        private AdLoadStatus rewardedAdState;
        /// <summary>
        /// Taken from RewardBasedVideoAd.Instance, the plugin's single rewarded-video object, so
        /// its handlers are attached once in AssignCallbacksToRewarded.
        /// </summary>
        private RewardBasedVideoAd currentRewardedAd;

        /// <summary>
        /// Counts LoadAd calls since the last successful load; for example two failures then a
        /// success report "3" with the LOADED event, then it resets to zero.
        /// </summary>
        private int requestAttempts = 0;

        /// <summary>
        /// Reward passed to ShowRewardedVideo, attached to the STARTED and REWARDED analytics
        /// events.
        /// </summary>
        private string currentAdReward;

        private enum AdEventType { FAILED, LOADED, STARTED, REWARDED, DEBUG }

        private enum AdLoadStatus { UNLOADED, LOADING, LOADED }

        /// <summary>
        /// Set only by the first Init call.
        /// </summary>
        private static Advertising instance;
        private int adSwitcher;
        /// <summary>
        /// Background music volume captured just before an ad is shown and restored after it
        /// closes.
        /// </summary>
        private float userSavedVolume = 1f;

        public void Init()
        {
            // A later Init call leaves the first registered instance in place.
            if (instance != null)
                return;
            instance = this;
        }

        private LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        private string rewardedAdId
        {
            get
            {
                return "ca-app-pub-0000000000000000/0000000000";
            }
        }

        // State properties
        public static bool UseInGameBanners
        {
            get
            {
                return (instance != null && instance.adDisplayRules.useInGameBanners);
            }
        }

        /// <summary>
        /// Starts the loading coroutine only if at least one placement flag is enabled; otherwise
        /// no ad is ever requested and IsVideoReadyAndAvailable always returns false.
        /// </summary>
        public static void SetDisplayRulesAndInitRewardedVideo(AdDisplayRules rules)
        {
            instance.adDisplayRules = rules;
            if (instance.adDisplayRules.allowIngameBooster ||
                instance.adDisplayRules.allowOutOfHearts ||
                instance.adDisplayRules.allowPrelevelBooster ||
                instance.adDisplayRules.allowSecondChance ||
                instance.adDisplayRules.allowCollectionCoins)
            {
                instance.StartCoroutine(instance.MaintainRewardedVideo());
            }
            else
            {
                SonyLog.Log(instance, "No rewarded ad placements enabled. Not starting rewarded ad service.");
            }
        }

        private IEnumerator MaintainRewardedVideo()
        {
            // Polls once per second until cloud sync has succeeded and player data exists, because
            // every later gate reads that data.
            while (!(LannodexSaveService.cloudSyncSuccessful &&
                SaveService != null &&
                SaveService.playerData != null))
            {
                yield return new WaitForSeconds(1);
            }

            var timeSinceInstall = DateTime.Now - SaveService.playerData.timeOfInstall;
            // Rechecked every 30 minutes; for example with a 24-hour minimum and 23.5 hours since
            // install, it waits 1800 s and then passes.
            while (timeSinceInstall.TotalHours < adDisplayRules.minHrsSinceInstallToView)
            {
                SonyLog.Log(this, "User has not had the game installed long enough for ads. Current install time: " + timeSinceInstall.TotalHours + ". Required install time: " + adDisplayRules.minHrsSinceInstallToView);
                yield return new WaitForSeconds(1800);
                timeSinceInstall = DateTime.Now - SaveService.playerData.timeOfInstall;
            }
            // Polls every 30 s until the last completed level reaches minimumLevel.
            while(adDisplayRules.minimumLevel > SaveService.playerData.lastLevelCompleted)
            {
                SonyLog.Log(this, "Not past required level of " + adDisplayRules.minimumLevel + " yet. Can't show ads.");
                yield return new WaitForSeconds(30);
            }

            // The handlers are attached here, once, after all gates have passed.
            rewardedAdState = AdLoadStatus.UNLOADED;
            currentRewardedAd = RewardBasedVideoAd.Instance;
            AssignCallbacksToRewarded();

            // The collection loop starts only after the same gates and shares rewardedAdState with
            // this loop.
            if (adDisplayRules.allowCollectionCoins)
            {
                StartCoroutine(MaintainRewardedVideoForCollection());
            }

            while (true)
            {
                var dateOfLastView = SaveService.playerData.rvLastViewTime;
                // Views count as zero once the last view falls on an earlier calendar day; for
                // example five views yesterday give zero today.
                var viewsToday = dateOfLastView.Date != DateTimeOffset.Now.Date ? 0 : SaveService.playerData.rvViewsToday;
                // At the daily cap, the loop rechecks every 30 minutes.
                if (viewsToday >= adDisplayRules.sharedViewsPerDay)
                {
                    SonyLog.Log(this, "Too many rewarded ad views for one day. Views: " + viewsToday+ ". Limit: " + adDisplayRules.sharedViewsPerDay + ".");
                    yield return new WaitForSeconds(1800);
                    continue;
                }

                // Waits until sharedTimer minutes after the last non-collection view, polling
                // every 5 s; for example a last view at 10:00 with a 10-minute timer holds the
                // loop until 10:10.
                while (DateTimeOffset.Now < SaveService.playerData.rvLastViewTime.AddMinutes(adDisplayRules.sharedTimer))
                {
                    SonyLog.Log(this, "Not yet past timer cooldown. Time remaining: " + (SaveService.playerData.rvLastViewTime.AddMinutes(adDisplayRules.sharedTimer) - DateTimeOffset.Now).TotalMinutes + " minutes.");
                    yield return new WaitForSeconds(5);
                }

                // Requests only when nothing is loading or loaded, because the collection loop may
                // already have started a request.
                if (rewardedAdState == AdLoadStatus.UNLOADED)
                {
                    SonyLog.Log(this, "All conditions met. Rewarded video now loading.");
                    rewardedAdState = AdLoadStatus.LOADING;

                    // The request is tagged child-directed from CoppaCompliance.underThirteen.
                    bool forChild = CoppaCompliance.underThirteen;
                    AdRequest.Builder requestBuilder = new AdRequest.Builder()
                        .TagForChildDirectedTreatment(forChild);
                    AdRequest request = requestBuilder.Build();

                    if(request == null || currentRewardedAd == null || string.IsNullOrEmpty(rewardedAdId))
                    {
                        SonyLog.Error(this, "Null request or currentRewardedAd or missing rewardedId");
                        yield return new WaitForSeconds(15);
                        continue;
                    }
                    currentRewardedAd.LoadAd(request, rewardedAdId);
                    requestAttempts++;
                }

                // Holds while an ad is in flight or waiting to be shown; a failed load or a closed
                // ad sets UNLOADED and lets the loop request again.
                while (rewardedAdState == AdLoadStatus.LOADING || rewardedAdState == AdLoadStatus.LOADED)
                {
                    yield return new WaitForSeconds(5);
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Repeats the main request cycle but checks only the collection cooldown, with no daily
        /// cap; install and level gates were already passed before this starts.
        /// </summary>
        private IEnumerator MaintainRewardedVideoForCollection()
        {
            while (true)
            {
                // Cooldown for collection coins is collectionTimer minutes after
                // rvLastViewTimeCollection, polled every 5 s.
                while (DateTimeOffset.Now < SaveService.playerData.rvLastViewTimeCollection.AddMinutes(adDisplayRules.collectionTimer))
                {
                    SonyLog.Log(this, "Not yet past timer cooldown. Time remaining: " + (SaveService.playerData.rvLastViewTimeCollection.AddMinutes(adDisplayRules.collectionTimer) - DateTimeOffset.Now).TotalMinutes + " minutes.");
                    yield return new WaitForSeconds(5);
                }

                if (rewardedAdState == AdLoadStatus.UNLOADED)
                {
                    SonyLog.Log(this, "All conditions met. Rewarded video now loading.");
                    rewardedAdState = AdLoadStatus.LOADING;

                    bool forChild = CoppaCompliance.underThirteen;
                    AdRequest.Builder requestBuilder = new AdRequest.Builder()
                        .TagForChildDirectedTreatment(forChild);
                    AdRequest request = requestBuilder.Build();

                    if(request == null || currentRewardedAd == null || string.IsNullOrEmpty(rewardedAdId))
                    {
                        SonyLog.Error(this, "Null request or currentRewardedAd or missing rewardedId");
                        yield return new WaitForSeconds(15);
                        continue;
                    }
                    currentRewardedAd.LoadAd(request, rewardedAdId);
                    requestAttempts++;
                }

                while (rewardedAdState == AdLoadStatus.LOADING || rewardedAdState == AdLoadStatus.LOADED)
                {
                    yield return new WaitForSeconds(5);
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Check if a loaded ad video may be shown at the given location.
        /// </summary>
        /// <returns></returns>
        public static bool IsVideoReadyAndAvailable(AdLocation location)
        {
            // Every placement first needs an ad in the LOADED state.
            if (instance.rewardedAdState != AdLoadStatus.LOADED) return false;
            // All placements except collection coins share the daily cap and cooldown, computed
            // the same way as in the main loop.
            if (location != AdLocation.COLLECTIONCOINS)
            {
                var playerData = instance.SaveService.playerData;
                var viewsToday = playerData.rvLastViewTime.Date != DateTimeOffset.Now.Date ? 0 : playerData.rvViewsToday;
                if (viewsToday >= instance.adDisplayRules.sharedViewsPerDay ||
                    DateTimeOffset.Now < playerData.rvLastViewTime.AddMinutes(instance.adDisplayRules.sharedTimer))
                    return false;
            }
            
            // The last gate is the placement's own flag; PRERANDOMBOOSTER uses the prelevel flag
            // and any unlisted location returns false.
            switch (location)
            {
                case AdLocation.INGAMEBOOSTER:
                    SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location + ", allowIngameBooster: " + instance.adDisplayRules.allowIngameBooster);
                    return instance.adDisplayRules.allowIngameBooster;
                case AdLocation.OUTOFHEARTS:
                    SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location + ", allowOutOfHearts: " + instance.adDisplayRules.allowOutOfHearts);
                    return instance.adDisplayRules.allowOutOfHearts;
                case AdLocation.PRELEVELBOOSTER:
                case AdLocation.PRERANDOMBOOSTER:
                    SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location + ", allowPrelevelBooster: " + instance.adDisplayRules.allowPrelevelBooster);
                    return instance.adDisplayRules.allowPrelevelBooster;
                case AdLocation.SECONDCHANCE:
                    SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location + ", allowSecondChance: " + instance.adDisplayRules.allowSecondChance);
                    return instance.adDisplayRules.allowSecondChance;
                case AdLocation.COLLECTIONCOINS:
                    SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location + ", allowCollectionCoins: " + instance.adDisplayRules.allowCollectionCoins);
                    return instance.adDisplayRules.allowCollectionCoins;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shows a rewarded video to the player.
        /// IMPORTANT: Only call this when IsVideoReadyAndAvailable returns true.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="reward"></param>
        /// <param name="onWatched"></param>
        /// <param name="onClosed"></param>
        public static void ShowRewardedVideo(AdLocation location, string reward, Action onWatched, Action onClosed)
        {
            // Checks the plugin's own loaded state, not rewardedAdState.
            if (!instance.currentRewardedAd.IsLoaded())
            {
                SonyLog.Warning(instance, "Cannot show rewarded video; there is no video loaded. Please check against IsRewardedVideoReady before calling ShowRewardedVideo.");
                return;
            }

            // Music is muted while the ad plays; userSavedVolume restores it in
            // HandleRewardedAdClosedCR.
            instance.userSavedVolume = AudioManager.instance.bgmVolume;
            AudioManager.instance.SetBackgroundMusicVolume(0);

            // Clearing first keeps handlers from an earlier show from firing alongside the new
            // ones.
            instance.ClearCallbacks();
            instance.adLocation = location;
            instance.onRewardedAdClosed += onClosed;
            instance.onRewardedAdWatched += onWatched;
            instance.currentAdReward = reward;

            // Results arrive asynchronously through the handlers below.
            instance.currentRewardedAd.Show();
        }

        #region admob callbacks

        #region Rewarded Video
        //called when we get a successful ad from the server
        private void HandleRewardedAdLoaded(object sender, EventArgs args)
        {
            SonyLog.Log(this, "Rewarded video loaded.");
            // LOADED makes IsVideoReadyAndAvailable pass and keeps both loops waiting until the ad
            // closes.
            rewardedAdState = AdLoadStatus.LOADED;
            var eventType = AdEventType.LOADED;
            var totalAttempts = requestAttempts.ToString();
            LogAnalyticsEvent(eventType, null, totalAttempts);
            requestAttempts = 0;
            adSwitcher = (adSwitcher == 0) ? 1 : 0;
        }

        //called if we failed
        private void HandleRewardedAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            SonyLog.Log(this, "Rewarded video failed to load. Error: " + args.Message);
            // Back to UNLOADED so a loop requests again after its 1 s pause and cooldown checks;
            // the message is logged as the analytics error.
            rewardedAdState = AdLoadStatus.UNLOADED;
            var eventType = AdEventType.FAILED;
            var eventDetail = args.Message;
            LogAnalyticsEvent(eventType, null, eventDetail);
        }

        //called when the ad view is active
        private void HandleRewardedAdOpened(object sender, EventArgs args)
        {

        }

        //called when the ads are done and the view is closed.
        private void HandleRewardedAdClosed(object sender, EventArgs args)
        {
            // The close work runs in a coroutine so it can be delayed by frames.
            StartCoroutine(HandleRewardedAdClosedCR());
        }
        private IEnumerator HandleRewardedAdClosedCR()
        {
            // The closed callback, state reset and volume restore run three frames after the close
            // event.
            yield return null;
            yield return null;
            yield return null;

            if (onRewardedAdClosed != null) onRewardedAdClosed();
            // Resetting after the callback frees both loops to request the next ad.
            rewardedAdState = AdLoadStatus.UNLOADED;
            AudioManager.instance.SetBackgroundMusicVolume(userSavedVolume);
        }

        //called when the user gets sent to the app store/browser from the add
        private void HandleRewardedAdLeavingApplication(object sender, EventArgs args)
        {

        }

        //called when the ad video starts playing.
        private void HandleRewardedAdStarted(object sender, EventArgs args)
        {
            LogAnalyticsEvent(AdEventType.STARTED, currentAdReward);
        }


        //called when the ad renders the reward to the user.
        private void HandleRewardedAdRewarded(object sender, Reward args)
        {
            if (onRewardedAdWatched != null) onRewardedAdWatched();
            // Collection-coin views update only their own timestamp and do not count toward the
            // daily cap.
            if (instance.adLocation == AdLocation.COLLECTIONCOINS)
                SaveService.playerData.rvLastViewTimeCollection = DateTimeOffset.Now;
            else
            {
                // The count is reset on a new day before incrementing; for example four views
                // yesterday become one view today.
                if (SaveService.playerData.rvLastViewTime.Date != DateTimeOffset.Now.Date)
                    SaveService.playerData.rvViewsToday = 0;
                SaveService.playerData.rvLastViewTime = DateTimeOffset.Now;
                SaveService.playerData.rvViewsToday++;
            }
            // Persists the new timestamps so the cap and cooldown hold across sessions.
            SaveService.Save(true);

            LogAnalyticsEvent(AdEventType.REWARDED, currentAdReward);
        }


        #endregion


        //rewarded video callbacks assign
        private void AssignCallbacksToRewarded()
        {
            // Without an ad object no handlers are attached, so rewardedAdState never leaves
            // LOADING after a request.
            if (currentRewardedAd == null)
            {
                SonyLog.Error(this, "Null currentRewardedAd");
                return;
            }
            currentRewardedAd.OnAdLoaded += HandleRewardedAdLoaded;
            currentRewardedAd.OnAdFailedToLoad += HandleRewardedAdFailedToLoad;
            currentRewardedAd.OnAdOpening += HandleRewardedAdOpened;
            currentRewardedAd.OnAdClosed += HandleRewardedAdClosed;
            currentRewardedAd.OnAdLeavingApplication += HandleRewardedAdLeavingApplication;
            currentRewardedAd.OnAdStarted += HandleRewardedAdStarted;
            currentRewardedAd.OnAdRewarded += HandleRewardedAdRewarded;

        }

        #endregion

        /// <summary>
        /// Drops only the game's callbacks; the AdMob handlers stay attached.
        /// </summary>
        private void ClearCallbacks()
        {
            onRewardedAdClosed = null;
            onRewardedAdWatched = null;
        }

        /// <summary>
        /// Every event carries the location and trigger; reward and error are added only when
        /// non-empty.
        /// </summary>
        private void LogAnalyticsEvent(AdEventType triggerType, string rewardType = null, string error = null)
        {
            var info = new Dictionary<string, object>() {
                {"adLocation", adLocation.ToString() },
                {"adEventTrigger", triggerType.ToString() },
            };
            if (!string.IsNullOrEmpty(rewardType))
            {
                info.Add("adReward", rewardType);
            }
            if (!string.IsNullOrEmpty(error))
            {
                info.Add("adError", error);
            }

            Analytics.Custom_Event("advertising", info);
        }
    }

}
