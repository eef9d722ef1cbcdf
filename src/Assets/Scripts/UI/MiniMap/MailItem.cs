/*
 * Shows one inbox row for a heart gift or a heart request from a friend. The owner must set
 * mailMessageType and friendUserId before friendName. Setting friendName builds the message and
 * button text from the type and asks the Facebook service for the friend's picture, which comes
 * back through DisplayProfilePic. A button click raises AcceptClickEvent for a heart and
 * SendClickEvent for a request, passing this item so the listener can act on that row.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Text = UnityEngine.UI.Text;

namespace QuameVio.Lannodex
{
    public class MailItem : MonoBehaviour
    {
        [SerializeField]
        Text m_messageText;
        [SerializeField]
        Image m_profileImage;
        [SerializeField]
        Text m_buttonText;
        [SerializeField]
        Button m_button;
        [SerializeField]
        GameObject m_badgeObject;

        string m_friendName;
        bool m_isRead;
        const string sendOneBackLocalizationKey = "SendHeart_Text";
        const string gaveYouHeartLocalizationKey = "GaveHeart_Text";
        const string askHeartLocalizationKey = "AskHeart_Text";

        /// <summary>
        /// Raised only for heart items; SendClickEvent is raised only for heartRequest items, and
        /// any other type raises neither.
        /// </summary>
        public event Action<MailItem> AcceptClickEvent;
        public event Action<MailItem> SendClickEvent;
        
        public string friendName
        {
            get { return m_friendName; }
            set
            {
                m_friendName = value;
                // Every set rebuilds the text and requests the picture again, so the type and user
                // id must already hold their final values.
                UpdateMessage();
            }
        }

        public string mailId { get; set; }

        public Inbox.MessageType mailMessageType { get; set; }

        public Sprite profilePic
        {
            get { return m_profileImage != null ? m_profileImage.sprite : null; }
            set
            {
                try
                {
                    // If the image is unassigned, the error is logged and the value is dropped
                    // instead of throwing.
                    if (m_profileImage == null)
                    {
                        LogIt.Error(this, "m_profileImage is unassigned");
                        return;
                    }

                    // Note the XCode 7.3.1 IL2CPP compiler will throw exceptions due to AOT limitations unless the properties are set the following way
                    m_profileImage.sprite = (value == null) ? null : value;
                }
                catch (NullReferenceException)
                {
                    LogIt.Error(this, "caught nullException");
                }
            }
        }

        public string friendUserId { get; internal set; }

        public bool isRead
        {
            get { return m_isRead; }
            set
            {
                m_isRead = value;
                // The unread badge is shown exactly when isRead is false, and m_badgeObject must
                // be assigned before the first set.
                m_badgeObject.SetActive(!m_isRead);
            }
        }

        void OnEnable()
        {
            m_button.onClick.AddListener(OnButtonClicked);
        }

        void OnDisable()
        {
            // Unity's overloaded bool check skips the removal when the button has already been
            // destroyed.
            if (m_button)
            {
                m_button.onClick.RemoveListener(OnButtonClicked);
            }
        }
        
        void OnButtonClicked()
        {
            if (mailMessageType == Inbox.MessageType.heart)
            {
                if (AcceptClickEvent != null)
                {
                    AcceptClickEvent(this);
                }
            }
            else if (mailMessageType == Inbox.MessageType.heartRequest)
            {
                if (SendClickEvent != null)
                {
                    SendClickEvent(this);
                }
            }
        }

        void UpdateButtonText(string buttonText)
        {
            m_buttonText.text = buttonText;
        }

        void UpdateMessage()
        {
            string message = string.Empty;
            
            // Only heart and heartRequest change the button label; any other type keeps the label
            // it already has.
            if (mailMessageType == Inbox.MessageType.heart)
            {
                UpdateButtonText(Localization.GetText("Accept"));
            }

            if (mailMessageType == Inbox.MessageType.heartRequest)
            {
                UpdateButtonText(Localization.GetText("Send"));
                message = friendName + Localization.GetText(askHeartLocalizationKey);
            }
            else
            {
                // Any type other than heartRequest, including heart, gets the gave-a-heart text
                // followed by the send-one-back text, joined by a space.
                message = friendName + Localization.GetText(gaveYouHeartLocalizationKey) + " " + Localization.GetText(sendOneBackLocalizationKey);
            }

            m_messageText.text = message;

            // Get the facebook profile image after the data is populated      
            FbService.instance.GetProfilePicture(friendUserId, DisplayProfilePic);
        }

        internal void DisplayProfilePic(string fbUserId, Texture2D fbProfilePic)
        {
            // An empty id is only logged, and the method carries on.
            if (string.IsNullOrEmpty(fbUserId))
            {
                LogIt.Error(this, "null or empty fbUserId");
            }

            // A null texture clears the current picture and returns before the user id comparison
            // below.
            if (fbProfilePic == null)
            {
                LogIt.Error(this, "null fbProfilePic");
                profilePic = null;
                return;
            }

            // A result for a user other than the current friendUserId is ignored, so that user's
            // picture is never shown on this row.
            if (friendUserId != fbUserId)
            {
                return;
            }

            // check for bad results as a sanity check
            if ((fbProfilePic.width <= 0) || (fbProfilePic.height <= 0))
            {
                // Bad dimensions are only logged, and the sprite is still created from them.
                LogIt.Error(this, "unexpected dimensions");
            }

            // The rect covers the whole texture; a 100 by 100 picture gives (0, 0, 100, 100).
            Rect spriteRect = new Rect(0, 0, fbProfilePic.width, fbProfilePic.height);
            profilePic = Sprite.Create(fbProfilePic, spriteRect, spriteRect.center);
        }
    }
}
