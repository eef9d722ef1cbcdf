// Sends one push notification to one friend (by their Swrve user id) through the game's server, which holds Swrve's push
// key, in the friend's language, then removes its own GameObject. TransactionalManager makes one for each push.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuameVio.Frameworks.Localization;
using Sony;
using UnityEngine;

/// <summary>
/// Each public method picks the template for one kind of push, fills it with string.Format and
/// hands the text to a coroutine. The coroutine posts the text, form-encoded with the friend's
/// Swrve id, to Keys.SWRVE_PUSH_URL. When the reply arrives, the result is logged and the
/// component's whole GameObject is destroyed, so one instance carries one push. A second Send on
/// the same object would stop when the first one's reply destroys the object.
/// </summary>
public class TransactionalNotification : MonoBehaviour
{
    public void SendPassedFriend(string swrveId, string language, string senderFirstName, int levelNumber)
    {
        Send(swrveId, string.Format(GetMessage("Push_PassedFriend", "{0} just passed you on level {1}!", language), senderFirstName, levelNumber));
    }

    public void SendNewFriendPlaying(string swrveId, string language, string senderFirstName)
    {
        Send(swrveId, string.Format(GetMessage("Push_NewFriendPlaying", "Your friend {0} has started playing!", language), senderFirstName));
    }

    public void SendSentHeart(string swrveId, string language, string senderFirstName)
    {
        Send(swrveId, string.Format(GetMessage("Push_SentHeart", "{0} sent you a life!", language), senderFirstName));
    }

    public void SendRequestedHeart(string swrveId, string language, string senderFirstName)
    {
        Send(swrveId, string.Format(GetMessage("Push_RequestedHeart", "{0} is asking you for a life!", language), senderFirstName));
    }

    public void SendNewMivilin(string swrveId, string language, string senderFirstName, string localizedMivilinName)
    {
        Send(swrveId, string.Format(GetMessage("Push_NewMivilin", "{0} just found {1}!", language), senderFirstName, localizedMivilinName));
    }

    // The text in the friend's language when the localization has it, else in English.
    private static string GetMessage(string localizationId, string englishText, string language)
    {
        // HasTextId is checked first, so an id the localization lacks falls back to the English
        // template, and the language argument is then not used.
        if (!Localization.HasTextId(localizationId))
        {
            return englishText;
        }
        return Localization.GetText(localizationId, language);
    }

    private void Send(string swrveId, string message)
    {
        StartCoroutine(SendRoutine(swrveId, message));
    }

    private IEnumerator SendRoutine(string swrveId, string message)
    {
        // Both values are URL-escaped so a name such as "Ann & Bo" cannot split the form into
        // extra fields: the spaces become "+" and the "&" becomes "%26".
        string body = "user=" + WWW.EscapeURL(swrveId) +
                      "&message=" + WWW.EscapeURL(message);
        var headers = new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" }
        };

        // Giving WWW a body makes it send a POST, and the yield below resumes only once a reply or
        // an error has come in.
        WWW request = new WWW(Keys.SWRVE_PUSH_URL, Encoding.UTF8.GetBytes(body), headers);
        yield return request;

        if (string.IsNullOrEmpty(request.error))
        {
            SonyLog.Log(this, "Push sent to " + swrveId + ": " + message);
        }
        else
        {
            SonyLog.Error(this, "Push to " + swrveId + " failed: " + request.error);
        }
        request.Dispose();

        // The object is destroyed only after the reply is logged, since destroying it earlier
        // would also stop this coroutine before it finished.
        Destroy(gameObject);
    }
}
