/*
 * Collects statistics for one level in static fields, samples the frame rate with a coroutine, and
 * reports everything as one "levelComplete" analytics event when the level ends. BeginTracking
 * resets the counters and starts frame-rate sampling. The public fields are read only when
 * FinishTracking builds the event, which then updates a retry counter stored in PlayerPrefs.
 * Because all state is static, only one level can be tracked at a time. FinishTracking must come
 * after BeginTracking, or it logs an error and does nothing.
 */
using UnityEngine;
using System.Collections;
using DeltaDNA;
using System.Collections.Generic;

public class UserLevelStats : MonoBehaviour
{
    /// <summary>
    /// Set by BeginTracking and cleared by FinishTracking, so a second finish or a finish before
    /// any start is refused.
    /// </summary>
    private static bool isTracking;
    /// <summary>
    /// Only decides whether TrackFPS writes framerate; the sampling loop keeps running while this
    /// is false.
    /// </summary>
    private static bool isTrackingFPS;

    // Store the data once a level is finished
    public static int bubblesRemaining;
    public static int bubblesUsed;
    public static float currencySpentHard;
    public static int currencySpentSoft;
    public static int secondChancesPurchased;
    public static LevelOutcome levelOutcome;
    public static int retryAmount;
    public static float framerate;
    /// <summary>
    /// BeginTracking does not reset this or isMinimapLevel, so they may be set before or after it;
    /// FinishTracking clears them at the end.
    /// </summary>
    public static bool isHeftyLevel;
    public static string heftyLevelDifficulty;
    public static int heftyLevelNumber;
    public static bool isMinimapLevel;
    public static string minimapId;
    public static int minimapLevelNumber;

    //Hard currency purchases
    public static int superFillAmount;

    //Booster data
    public static int superUsedAmount;
    public static bool boostersUsed_extraBubbles;
    public static bool boostersUsed_starShower;
    public static int boostersUsed_superfill;
    public static int boostersUsed_rainbowBubble;
    public static int boostersUsed_horizontalZap;
    public static int boostersUsed_verticalZap;
    public static int boostersUsed_colorClear;

    public static bool boostersPurchased_extraBubbles;
    public static bool boostersPurchased_starShower;
    public static int boostersPurchased_superfill;
    public static int boostersPurchased_superfill_ingame;
    public static int boostersPurchased_rainbowBubble;
    public static int boostersPurchased_horizontalZap;
    public static int boostersPurchased_verticalZap;
    public static int boostersPurchased_colorClear;

    /// <summary>
    /// Being static, it starts the sampling loop on the shared CoroutineRunner rather than on a
    /// component of its own.
    /// </summary>
    public static void BeginTracking()
    {
        isTracking = true;
        isTrackingFPS = true;

        bubblesRemaining = 0;
        bubblesUsed = 0;
        currencySpentHard = 0;
        currencySpentSoft = 0;

        secondChancesPurchased = 0;
        framerate = 0;

        superFillAmount = 0;

        superUsedAmount = 0;

        boostersUsed_extraBubbles = false;
        boostersUsed_starShower = false;
        boostersUsed_superfill = 0;
        boostersUsed_rainbowBubble = 0;
        boostersUsed_horizontalZap = 0;
        boostersUsed_verticalZap = 0;
        boostersUsed_colorClear = 0;

        boostersPurchased_extraBubbles = false;
        boostersPurchased_starShower = false;
        boostersPurchased_superfill = 0;
        boostersPurchased_superfill_ingame = 0;
        boostersPurchased_rainbowBubble = 0;
        boostersPurchased_horizontalZap = 0;
        boostersPurchased_verticalZap = 0;
        boostersPurchased_colorClear = 0;

        heftyLevelNumber = 0;
        // "n/a" is what gets sent for the hefty and minimap strings when the level is neither
        // kind.
        heftyLevelDifficulty = "n/a";

        minimapLevelNumber = 0;
        minimapId = "n/a";

        //first call of FPS tracking at level start
        CoroutineRunner.Instance.StartCoroutine(TrackFPS());
    }

    /// <summary>
    /// framerate keeps its last sample after this; only BeginTracking turns sampling back on.
    /// </summary>
    public static void StopFPS()
    {
        isTrackingFPS = false;
    }

    // Use this for initialization
    void Start()
    {
        // A component placed in a scene also starts its own sampling loop here, independent of
        // BeginTracking.
        StartCoroutine(TrackFPS());
    }

    /// <summary>
    /// Never ends. WaitForSeconds waits in scaled time, but the elapsed time is measured in real
    /// time, so the rate stays correct when the time scale changes; e.g. 15 frames over 0.25 s
    /// gives 60.
    /// </summary>
    public static IEnumerator TrackFPS()
    {
        while (true)
        {
            var lastFrameCount = Time.frameCount;
            var lastTime = Time.realtimeSinceStartup;

            yield return new WaitForSeconds(.25f);

            // The flag is checked after the wait, so an interval during which tracking was stopped
            // is discarded.
            if (isTrackingFPS)
            {
                var timeSpan = Time.realtimeSinceStartup - lastTime;
                var frameCount = Time.frameCount - lastFrameCount;
                framerate = Mathf.RoundToInt(frameCount / timeSpan);
            }
		}
    }

    public static void FinishTracking(LevelOutcome outcome, bool retried = false)
    {
        if (!UserLevelStats.isTracking)
        {
            Debug.LogError("Attempting to finalize level tracking before it has begun.");
            return;
        }

        UserLevelStats.levelOutcome = outcome;
        UserLevelStats.isTracking = false;

        // The retry figure sent comes from this stored value, not from the retryAmount field.
        int attempts = PlayerPrefs.GetInt("currentLevelAttempts", 0);

        var eventParams = new Dictionary<string, object>() {
            {"bubblesRemaining", bubblesRemaining},
			{"bubblesUsed", bubblesUsed},
			{"currencySpentSoft", currencySpentSoft},
			{"secondChancesPurchased", secondChancesPurchased},
			{"levelOutcome", levelOutcome},
			{"levelRetried", retried},
			{"retryAmount", attempts},
			{"isHeftyLevel", isHeftyLevel},
			{"heftyLevelNumer", heftyLevelNumber},
			{"heftyLevelDifficulty", heftyLevelDifficulty},
			{"isMinimapLevel", isMinimapLevel},
			{"minimapId", minimapId },
			{"miniMapLevelNumber", minimapLevelNumber},
			{"superFillAmount", superFillAmount},
			{"superUsedAmount", superUsedAmount},
			{"boostersUsed_rainbowBubble", boostersUsed_rainbowBubble},
			{"boostersUsed_horizontalZap", boostersUsed_horizontalZap},
			{"boostersUsed_verticalZap", boostersUsed_verticalZap},
			{"boostersUsed_colorClear", boostersUsed_colorClear},
			{"boostersUsed_extraBubbles", boostersUsed_extraBubbles},
			{"boostersUsed_starShower", boostersUsed_starShower},
			{"boostersPurchased_superfill", boostersPurchased_superfill},
			{"boostersPurchased_superfill_ingame", boostersPurchased_superfill_ingame},
			{"boostersPurchased_rainbowBubble", boostersPurchased_rainbowBubble},
			{"boostersPurchased_horizontalZap", boostersPurchased_horizontalZap},
			{"boostersPurchased_verticalZap", boostersPurchased_verticalZap},
			{"boostersPurchased_colorClear", boostersPurchased_colorClear},
			{"boostersPurchased_extraBubbles", boostersPurchased_extraBubbles},
			{"boostersPurchased_starShower", boostersPurchased_starShower},
			{"amount", framerate},
			{"levelDataGroup", GameConstants.GetString("LEVEL_DATA_GROUP")},
            {"deviceName", ClientInfo.DeviceName},
        };

        Sony.Analytics.Custom_Event("levelComplete", eventParams);

        //* Persist the retries on the level *//
        if (levelOutcome != LevelOutcome.WON && !isHeftyLevel && !isMinimapLevel)
        {
            // Only non-won outcomes on ordinary levels count as another attempt; e.g. a stored 2
            // is sent as 2 and then saved as 3. Nothing here resets it on a win.
            attempts++;
			PlayerPrefs.SetInt("currentLevelAttempts", attempts);
        }
        else
        {
            // Reached on a win, and on any outcome of a hefty or minimap level.
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.PassedFriend, null, null);
        }

        // Cleared so the next level counts as an ordinary one unless these are set again.
        isHeftyLevel = false;
        isMinimapLevel = false;
    }

    void OnApplicationQuit()
    {
        if (isTracking)
        {
            // A quit during a level is reported as CLOSED, with retried left false.
            FinishTracking(LevelOutcome.CLOSED);
        }
    }
}
