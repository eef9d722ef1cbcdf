/*
 * Opens the challenge leaderboard the first time a player enters during each challenge, tracked
 * per challenge id in secure player prefs; every other case finishes at once. When the leaderboard
 * opens, Finish is handed to the HUD as its callback.
 */
using System;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopHeftysLeaderboardFirstTimeAction : CollectionAction
    {
        private const string KEY_FIRSTTIME_LEADERBOARDOPEN = "KEY_FIRSTTIME_LEADERBOARDOPEN";
        public PopHeftysLeaderboardFirstTimeAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (ChallengeManager.challengeIsInProgress)
            {
                var challengeData = ChallengeManager.GetCurrentChallengeState();
                if (challengeData == null || String.IsNullOrEmpty(challengeData.challengeId))
                {
                    LogIt.Error(this, "Challenge in progress and active challenge mismatch.");
                    Finish();
                    return;
                }

                // Example: challenge id abc gives KEY_FIRSTTIME_LEADERBOARDOPENabc, so each new
                // challenge shows the leaderboard once more.
                var keyChallenge = KEY_FIRSTTIME_LEADERBOARDOPEN + challengeData.challengeId;
                int shownFirstTime = SecurePlayerPrefs.GetInt(keyChallenge, 0);

                if (shownFirstTime == 0)
                {
                    hud.challengeModeHud.OpenHeftysChallengeLeaderboard(Finish);
                    // The flag is saved straight after opening, so it is set even if the
                    // leaderboard is never closed.
                    SecurePlayerPrefs.SetInt(keyChallenge, 1);
                    SecurePlayerPrefs.Save();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }
    }
}
