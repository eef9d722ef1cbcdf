/*
 * Builds a challenge leaderboard from two asynchronous database requests: the player's own rank
 * and the top N players. InitializeLeaderboard resets state, shows a loading panel, and starts
 * both requests. Each callback writes rows into a shared array and then calls DataUpdated. Only
 * after both callbacks have arrived, in either order, is the array handed to the looping scroll
 * view and the view scrolled toward the player's row. The array has one slot beyond the requested
 * count, which holds the player's own row when they rank outside the top N.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class HeftysChallengeLeaderboard : MonoBehaviour
{
	[SerializeField]
	private GameObject m_loadingPanelObject;

	[SerializeField]
	private LoopScrollRect m_loopScrollRect;

	public event Action<bool> PlayerScoresRetrievedEvent;

	/// <summary>
	/// Ranks of -1 and 0 both mean the player has no placed score.
	/// </summary>
	private string currentPlayerId;
	private bool m_isExpired;

	//  This is just for passing data to the scroll rect view. A new one will be created if needed.
	private LoopScrollArraySource<HeftyItemData> m_loopScrollRectArraySource;

	private HeftyItemData[] m_heftyItems;

	/// <summary>
	/// Counts completed callbacks; DataUpdated acts when it reaches two.
	/// </summary>
	private readonly Dictionary<int, HeftysLeaderboardItem> m_leaderboardItems = new Dictionary<int, HeftysLeaderboardItem>();

	private int m_dataUpdateIndex;

	private int m_currentPlayerRank = -1;

	private LannodexDynamoDB m_mivilinDyanmoDb;

	public class HeftyItemData
	{
		public int playerRank = -1;
		public string playerId = string.Empty;

		public string playerName = string.Empty;

		public int playerScore;
		public int playerCrowns;

		public bool isActivePlayer;
		public bool isTimeExpired;

		public HeftyItemData(int _playerRank, string _playerId, string _playerName, int _playerScore, int _playerCrowns, bool _isActivePlayer, bool _isTimeExpired)
		{
			playerRank = _playerRank;
			playerId = _playerId;
			playerName = _playerName;
			playerScore = _playerScore;
			playerCrowns = _playerCrowns;
			isActivePlayer = _isActivePlayer;
			isTimeExpired = _isTimeExpired;
		}

		public HeftyItemData()
		{
			// empty ctor
		}

		public override string ToString()
		{
			var result = new StringBuilder();
			result.Append("Player Rank :" + playerRank);
			result.Append("Player Id:" + playerId);
			result.Append("Player Score:" + playerScore);
			result.Append("Is Active player:" + isActivePlayer);
			return result.ToString();
		}
	}



	/// <summary>
	/// Starts hidden; some other code must activate the object before the leaderboard appears.
	/// </summary>
	private void Awake()
	{
		gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		// Stops any running coroutines whenever the panel is hidden.
		StopAllCoroutines();
	}
	public void InitializeLeaderboard(string tempCurrentPlayerId)
	{
		// Slots 0 to max-1 hold ranks 1 to max, and slot max holds the player's own out-of-range
		// row.
		m_heftyItems = new HeftyItemData[ActiveChallengeData.maxNumberOfItemsRequestedByClient + 1];
		m_dataUpdateIndex = 0;
		m_currentPlayerRank = -1;

		// A missing or non-positive time remaining counts as expired, and every row built
		// afterwards is flagged with that state.
		m_isExpired = true;

		if (ActiveChallengeData.timeRemaining != null)
		{
			if (ActiveChallengeData.timeRemaining.Value.TotalSeconds > 0.0)
			{
				m_isExpired = false;
			}
		}

		m_loadingPanelObject.SetActive(value: true);

		currentPlayerId = tempCurrentPlayerId;

		// returns the current rank for the player's score or -1 when the player doesn't have a score
		DynamoDb.GetChallengeRankForPlayer(ActiveChallengeData.challengeData.ID, currentPlayerId,
			HandleRankCallbackForUser);

		// returns all of the scores for some amount of the top players (rank, name, score)
		DynamoDb.GetChallengeTopNPlayers(ActiveChallengeData.challengeData.ID, HandleReceivedTopPlayers);
	}

	private void HandleRankCallbackForUser(bool success, LeaderboardData leaderboardData)
	{
		if (success)
		{
			m_currentPlayerRank = leaderboardData.playerRank;
			// A player inside the top N is already covered by the top-players list, so only a rank
			// past the limit gets the extra last slot.
			if (m_currentPlayerRank > ActiveChallengeData.maxNumberOfItemsRequestedByClient)
			{
				m_heftyItems[ActiveChallengeData.maxNumberOfItemsRequestedByClient] = new HeftyItemData(
					_playerRank: m_currentPlayerRank,
					_playerId: currentPlayerId,
					_playerName: leaderboardData.playerName,
					_playerScore: leaderboardData.playerScore,
					_playerCrowns: leaderboardData.playerCrowns,
					_isActivePlayer: true,
					_isTimeExpired: m_isExpired);
			}
		}

		// Runs on failure too, so the loading panel still clears.
		DataUpdated();
	}

	private void HandleReceivedTopPlayers(bool success, List<LeaderboardData> playerDataList)
	{
		if (PlayerScoresRetrievedEvent != null)
		{
			// Subscribers hear about the result before any rows are written.
			PlayerScoresRetrievedEvent(success);
		}

		var numberOfItems = 0;
		if (success && playerDataList.Count > 0)
		{
			numberOfItems = playerDataList.Count;
			for (int i = 0; i < numberOfItems; i++)
			{
				// Get player Data from db results to populate leaderboard
				var playerData = playerDataList[i];
				var isActivePlayer = false;
				// Set Player Values for Active Challenges
				if (!string.IsNullOrEmpty(currentPlayerId))
				{
					if (playerData.playerId == currentPlayerId)
					{
						ActiveChallengeData.playerRank = playerData.playerRank;
						isActivePlayer = true;
					}
				}

				// Ranks are 1-based and placed by rank rather than by list order, so rank 1 goes
				// to slot 0. A rank outside 1 to max+1 would index outside the array.
				m_heftyItems[playerData.playerRank - 1] = new HeftyItemData(
						_playerRank: playerData.playerRank,
						_playerId: playerData.playerId,
						_playerName: playerData.playerName,
						_playerScore: playerData.playerScore,
						_playerCrowns: playerData.playerCrowns,
						_isActivePlayer: isActivePlayer,
						_isTimeExpired: m_isExpired);
			}

			// numberOfItems-1 in the fill loop then starts right after the last returned row. With
			// three results and a limit of 50, slots 3 to 49 get empty rows. On failure or an
			// empty list, the loop starts at -1, skips it, and fills slots 0 to 49.
			numberOfItems++; // plus one to convert from zero indexed
		}

		// Fill the remaining rows with null objects
		for (int i = numberOfItems - 1; i < ActiveChallengeData.maxNumberOfItemsRequestedByClient; i++)
		{
			if (m_heftyItems.Length > i)
			{
				if (i < 0)
				{
					continue;
				}

				m_heftyItems[i] = new HeftyItemData();
			}
		}

		DataUpdated();
	}

	private void DataUpdated()
	{
		m_dataUpdateIndex++;
		// Both callbacks must arrive exactly once per InitializeLeaderboard, which resets this
		// counter.
		if (m_dataUpdateIndex == 2) // 2 => names, current user data.
		{
			m_loadingPanelObject.SetActive(value: false);

			// Turn on leaderboard
			m_loopScrollRectArraySource = new LoopScrollArraySource<HeftyItemData>(m_heftyItems);
			m_loopScrollRect.dataSource = m_loopScrollRectArraySource;

			// The scroll target depends on the rank. No rank starts at the top. A rank of 7 starts
			// at index 6. With a limit of 50, a rank of 80 starts at index 48, close to the extra
			// row in slot 50.
			if (m_currentPlayerRank == -1 || m_currentPlayerRank == 0)
			{
				m_loopScrollRect.RefillCells();
			}
			else if (m_currentPlayerRank > ActiveChallengeData.maxNumberOfItemsRequestedByClient)
			{
				// Fixes screen shaking, due to way scrollview works!
				m_loopScrollRect.RefillCells(ActiveChallengeData.maxNumberOfItemsRequestedByClient - 2);
			}
			else
			{
				m_loopScrollRect.RefillCells(m_currentPlayerRank - 1);
			}
		}
	}

	private LannodexDynamoDB DynamoDb
	{
		get
		{
			if (m_mivilinDyanmoDb == null)
			{
				// Found once by scene search and cached; it stays null if no LannodexDynamoDB
				// exists in the scene.
				m_mivilinDyanmoDb = FindObjectOfType<LannodexDynamoDB>();
			}
			return m_mivilinDyanmoDb;
		}
	}
}
