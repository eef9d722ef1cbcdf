/*
 * Fetches and shows the player's rank for the active challenge once the popup's intro starts.
 * InitPopup must be called first so the request carries the right player id. The rank arrives
 * through HandleRankReceived, which stores it in the shared ActiveChallengeData and hides the
 * loading screen; on failure it raises RankNotFoundEvent instead.
 */
using System;
using UnityEngine;
using QuameVio.BubbleShooter;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class ChallengeEndPopup: ClosePopup
    {
        [SerializeField] private Text m_playerRankText;
        [SerializeField] private GameObject m_loadingScreen;
        public event Action RankNotFoundEvent;
        private string m_playerId;

        public void InitPopup(string playerId)
        {
            // If this is not set before the intro, the rank request is sent with a null id.
            m_playerId = playerId;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
             if (ActiveChallengeData.challengeData != null) {
                m_loadingScreen.SetActive(true);
                LannodexDynamoDB.Instance.GetChallengeRankForPlayer(ActiveChallengeData.challengeData.ID, m_playerId, HandleRankReceived);
             }
        }
        
        void HandleRankReceived(bool success, LeaderboardData leaderboardData)
        {
            if (success) {
                ActiveChallengeData.playerRank = leaderboardData.playerRank;
                // Any rank of zero or below is stored and shown as 0; for example, -1 becomes 0.
                if (ActiveChallengeData.playerRank <= 0) {
                    ActiveChallengeData.playerRank = 0;
                }
                m_playerRankText.text = ActiveChallengeData.playerRank.ToString();
                m_loadingScreen.SetActive(false);
                
            } else {
                // The null check avoids invoking the event when nothing has subscribed to it.
                if (RankNotFoundEvent != null) {
                    RankNotFoundEvent();
                }
            }
        }
    }
}
