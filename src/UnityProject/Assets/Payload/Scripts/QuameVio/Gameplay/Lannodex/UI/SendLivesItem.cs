/*
 * One row in a send-lives list, showing a friend's name and profile picture. Toggle changes are
 * reported to ToggleEvent together with the stored id. UpdatePlayerInfo should run first so the id
 * is set before any toggle reports it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SendLivesItem : MonoBehaviour
    {
        [SerializeField] private Text m_playerName;
        [SerializeField] private Image m_playerProfilePic;
        [SerializeField] private Toggle m_toggleItem;
        
        public Action<bool, string> ToggleEvent;
        
        private string m_facebookId;

        public void UpdatePlayerInfo(string fbId, string playerName)
        {
            m_facebookId = fbId;
            m_playerName.text = playerName;
            // The picture arrives later through the callback. Until then, the row keeps whatever
            // sprite it already had.
            FbService.instance.GetProfilePicture(m_facebookId, HandleGetPictureCallback);
        }
        
        public void HandleToggleClicked(bool value)
        {
            if (ToggleEvent != null)
            {
                ToggleEvent.Invoke(value, m_facebookId);
            }
        }
        
        void HandleGetPictureCallback(string facebookID, Texture2D image)
        {
            // A null texture or an unassigned image component leaves the sprite unchanged.
            if (image != null && m_playerProfilePic != null)
            {
                image.filterMode = FilterMode.Trilinear;
                // The sprite covers the whole texture with a centered pivot.
                m_playerProfilePic.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        public void ActivateItem()
        {
            m_toggleItem.isOn = true;
            // Invoking the event explicitly makes listeners run even when the toggle was already
            // on. When the state does change, Unity's isOn setter has already notified them once.
            m_toggleItem.onValueChanged.Invoke(true);
        }

        public void DisableItem()
        {
            m_toggleItem.isOn = false;
            m_toggleItem.onValueChanged.Invoke(false);
        }
    }
}
