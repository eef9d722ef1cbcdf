// One friend's row on the friends leaderboard: rank, name, level and crowns; a click asks for that friend's info popup.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Rows sort by PlayerRank ascending through CompareTo, so sorting a list of rows puts rank 1
    /// before rank 2.
    /// </summary>
    public class LeaderboardItem : MonoBehaviour, IComparable<LeaderboardItem>
    {
        [SerializeField]
        private Text m_rankText;
        [SerializeField]
        private Text m_nameText;
        [SerializeField]
        private Text m_levelText;
        [SerializeField]
        private Text m_crownsText;
        [SerializeField]
        private Image m_profileImage;
        [SerializeField]
        private GameObject m_activePlayerObject;
        [SerializeField]
        private Button m_button;

        /// <summary>
        /// Raised on click with data built from this row's Facebook id, name, rank and displayed
        /// level.
        /// </summary>
        public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent;

        private string m_facebookId;
        private string m_playerName;
        private int m_level;

        public int PlayerRank { get; private set; }

        /// <summary>
        /// The click listener is added here and removed in OnDisable, so a row that is disabled and
        /// enabled again keeps a single listener.
        /// </summary>
        private void OnEnable()
        {
            if (m_button)
            {
                m_button.onClick.AddListener(HandleClick);
            }
        }

        private void OnDisable()
        {
            if (m_button)
            {
                m_button.onClick.RemoveListener(HandleClick);
            }
        }

        // playerLevel is the index of the highest level the player completed.
        public void Init(string fbId, int playerLevel, int playerRank, LannodexPlayerData playerData, bool isActivePlayer, int crowns)
        {
            m_facebookId = fbId;
            // The shown level is one more than the given index: a playerLevel of 0 displays as 1,
            // and that value is also sent on click.
            m_level = playerLevel + 1;

            string friendName;
            // The active player's name is the signed-in user's; others come from the friends map
            // by Facebook id, and a null map or unknown id gives an empty name.
            if (isActivePlayer)
            {
                m_playerName = FbService.instance.UserName;
            }
            else if (FbService.instance.Friends != null && FbService.instance.Friends.TryGetValue(fbId, out friendName))
            {
                m_playerName = friendName;
            }
            else
            {
                m_playerName = string.Empty;
            }

            m_nameText.text = m_playerName;
            m_levelText.text = m_level.ToString();
            m_crownsText.text = crowns.ToString();
            if (m_activePlayerObject)
            {
                m_activePlayerObject.SetActive(isActivePlayer);
            }
            UpdateRank(playerRank);

            FbService.instance.GetProfilePicture(m_facebookId, HandleGetPictureCallback);
        }

        /// <summary>
        /// Updates both the sort key used by CompareTo and the rank label, so it can re-rank a row
        /// without calling Init again.
        /// </summary>
        public void UpdateRank(int playerRank)
        {
            PlayerRank = playerRank;
            m_rankText.text = PlayerRank.ToString();
        }

        public int CompareTo(LeaderboardItem other)
        {
            // A null other throws, since its PlayerRank is read directly.
            return PlayerRank.CompareTo(other.PlayerRank);
        }

        private void HandleClick()
        {
            if (OpenSecondLeaderBoardPopupEvent == null)
            {
                LogIt.Error(this, "Clicked but no one is listening");
                return;
            }
            OpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData.GetInstance(m_facebookId, m_playerName, PlayerRank, m_level));
        }

        private void HandleGetPictureCallback(string facebookId, Texture2D image)
        {
            if (image != null && m_profileImage != null)
            {
                // The sprite spans the whole texture with a centred pivot; a 64x64 texture gives
                // Rect(0, 0, 64, 64).
                m_profileImage.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
