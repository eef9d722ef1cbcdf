/*
 * Base for super bubbles: spawning installs the serialized art prefab, and subclasses call
 * AnnounceSuperActivated to report activation to the board.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class BaseSuperBubble : BaseBubble
    {
        [SerializeField]
        private GameObject m_artPrefab;

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        protected void AnnounceSuperActivated()
        {
            // Only a MivilinBoard receives the announcement; any other board logs an error
            // instead.
            var mivilinBoard = board as MivilinBoard;
            if (mivilinBoard == null)
            {
                Debug.LogError("Missing a MivilinBoard. BombBubble cannot announce that a super has been activated.");
                return;
            }
            mivilinBoard.AnnounceSuperActivated(this);
        }
    }
}
