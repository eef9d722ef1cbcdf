// One row of Hefty's challenge leaderboard. The LoopScrollRect hands each cell its row with the ScrollCellContent message.
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class HeftysLeaderboardItem : MonoBehaviour
	{
		[SerializeField]
		private Text m_rankText;
		[SerializeField]
		private Text m_nameText;
		[SerializeField]
		private Text m_scoreText;
		[SerializeField]
		private Text m_crownsText;
		[SerializeField]
		private GameObject m_activePlayerObject;

		private void ScrollCellContent(HeftysChallengeLeaderboard.HeftyItemData itemData)
		{
			// Rows the server did not fill stay blank.
			bool hasPlayer = itemData != null && itemData.playerRank > 0;
			m_rankText.text = hasPlayer ? itemData.playerRank.ToString() : string.Empty;
			m_nameText.text = hasPlayer ? itemData.playerName : string.Empty;
			m_scoreText.text = hasPlayer ? itemData.playerScore.ToString() : string.Empty;
			m_crownsText.text = hasPlayer ? itemData.playerCrowns.ToString() : string.Empty;
			if (m_activePlayerObject)
			{
				m_activePlayerObject.SetActive(hasPlayer && itemData.isActivePlayer);
			}
		}
	}
}
