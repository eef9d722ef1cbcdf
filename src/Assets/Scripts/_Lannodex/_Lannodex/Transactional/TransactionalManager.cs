/*
 * Sends transactional push notifications about the local player to their friends.
 * SendNotifications first makes sure the local first name is known, fetching it asynchronously and
 * calling itself again if needed. It then applies several gates and stores the notification type,
 * target ids and unlocked name in fields. Next it loads every friend's player record; each load's
 * callback, HandleFriendDataLoaded, filters the record and hands it to SendNotificationToPlayer.
 * That method reads the stored fields and creates one TransactionalNotification object for each of
 * the friend's push ids.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.Lannodex;
using System;

public class TransactionalManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static TransactionalManager instance;

    /// <summary>
    /// Never changed in this class; while true, a missing first name blocks sending.
    /// </summary>
    bool isLocalNameRequired = true;

    /// <summary>
    /// Set only inside the name-fetch callback; once it is set, a still-empty name aborts every
    /// later send with an error.
    /// </summary>
    bool hasTriedFetchingName = false;

    string localPlayerFirstName;

    string localizedMivilinName;

    LannodexSaveService saveService
    {
        get
        {
            return LannodexSaveService.Instance;
        }
    }

    LannodexDynamoDB dynamoDB
    {
        get
        {
            return LannodexDynamoDB.Instance;
        }
    }

    /// <summary>
    /// currentType, idsToPush and localizedMivilinName hold the latest call's arguments.
    /// Friend-load callbacks read them when they fire, so a newer call overwrites what the pending
    /// callbacks of an older call will use.
    /// </summary>
    NotificationType currentType;

    List<string> idsToPush;

    public enum NotificationType
    {
        PassedFriend,
        NewFriendPlaying,
        HeartSent,
        HeartRequested,
        MivilinUnlocked
    };

    void Awake()
    {
        instance = this;
    }

    public void SendNotifications(NotificationType type, List<string> idsToPush = null, string localizedMivilinName = null)
    {
        if(string.IsNullOrEmpty(localPlayerFirstName) && isLocalNameRequired)
        {
            if(!string.IsNullOrEmpty(FbService.instance.FirstName))
            {
                localPlayerFirstName = FbService.instance.FirstName;
            }
            else
            {
                if(!hasTriedFetchingName)
                {
                     // The callback calls SendNotifications again with the same arguments; if the
                     // fetched first name is empty, that second call reaches the
                     // hasTriedFetchingName branch and aborts with an error.
                     Action<string, string> GetNameFunction = delegate (string first, string last) 
                    { 
                        hasTriedFetchingName = true;
                        localPlayerFirstName = first; 
                        SendNotifications(type, idsToPush, localizedMivilinName);
                    };

                    // When the player is not logged in, nothing is requested and the send just
                    // returns, leaving hasTriedFetchingName false so a later call can try again.
                    if(FbService.instance.IsLoggedIn)
                    {
                        Sony.SonyLog.Log(this, "Attempting to fetch player name before re-attempting transactional push.");
                        FbService.instance.GetFirstLastName(FbService.instance.UserID, GetNameFunction);
                    }
                }
                else
                {
                    Sony.SonyLog.Error(this, "Could not retrieve local player's first name. Aborting transactional push.");
                }
                return;
            }
        }

        Sony.SonyLog.Log(this, "Attempting to send " + type.ToString() + " transactional notification.");

        // Gates run in order and each one ends the send with a log: no friends or friend list not
        // fetched, type disabled by GameConstants rules, the once-only new-friend push already
        // sent, a missing unlocked name, or hearts without target ids.
        if(FbService.instance.Friends.Count == 0 || !FbService.instance.DidGetFriendsRun)
        {
            Sony.SonyLog.Log(this, "No friends. Aborting transactional push.");
            return;
        }

        if (!IsNotificationAllowed(type))
        {
            Sony.SonyLog.Log(this, "Notification of type " + type.ToString() + " is disabled. Aborting transactional push.");
            return;
        }

        if(type == NotificationType.NewFriendPlaying && PlayerPrefs.HasKey("Sony_HasSentNewFriendPush"))
        {
            Sony.SonyLog.Log(this, "Already sent NewFriendPlaying notification. Aborting transactional push.");
            return;
        }

        if(type == NotificationType.MivilinUnlocked && string.IsNullOrEmpty(localizedMivilinName))
        {
            Sony.SonyLog.Warning(this, "Invalid Lannodex name. Aborting transactional push.");
            return;
        }

        // Empty ids are accepted for the other types, which never read idsToPush.
        if(idsToPush == null || idsToPush.Count == 0)
        {
            if (type == NotificationType.HeartSent || type == NotificationType.HeartRequested)
            {
                Sony.SonyLog.Warning(this, "No IDs supplied for heart notification. Aborting transactional push.");
                return;
            }
        }

        currentType = type;
        this.idsToPush = idsToPush;
        this.localizedMivilinName = localizedMivilinName;

        // Each friend key is passed as the player id to load; results arrive later through
        // HandleFriendDataLoaded.
        foreach(string key in FbService.instance.Friends.Keys)
        {
            LannodexDynamoDB.Instance.LoadPlayerById(HandleFriendDataLoaded, key, true, false);
        }
    }

    /// <summary>
    /// Any type not listed returns false, so a new enum value stays disabled until it is added
    /// here.
    /// </summary>
    bool IsNotificationAllowed(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.HeartRequested:
                return GameConstants.NotificationRules.allowHeartsRequested;
            case NotificationType.HeartSent:
                return GameConstants.NotificationRules.allowSendHearts;
            case NotificationType.NewFriendPlaying:
                return GameConstants.NotificationRules.allowNewFriendPlaying;
            case NotificationType.PassedFriend:
                return GameConstants.NotificationRules.allowPassedFriend;
            case NotificationType.MivilinUnlocked:
                return GameConstants.NotificationRules.allowUnlockedMivilin;

            default:
                return false;
        }
    }

	/// <summary>
	/// Silently drops failed, missing, corrupted or id-less records, the local player's own record,
	/// and records without push ids; only the rest reach SendNotificationToPlayer.
	/// </summary>
	private void HandleFriendDataLoaded(bool success, bool notFound, bool isCorrupted, LannodexPlayerData friendData)
	{
        if (!success)
        {
            return;
        }

        if (notFound)
        {
            return;
        }

        if (isCorrupted)
        {
            return;
        }

        if (friendData == null || string.IsNullOrEmpty(friendData.playerId))
        {
            return;
        }

        if (friendData.playerId == LannodexSaveService.Instance.playerData.playerId)
        {
            return;
        }

        if (friendData.swrveIds == null)
        {
            return;
        }

        SendNotificationToPlayer(friendData);
    }

	void SendNotificationToPlayer(LannodexPlayerData friendData)
	{
		// Unlike the callback's checks, a null here is logged as a warning.
		if(friendData == null || saveService == null || saveService.playerData == null ||
            string.IsNullOrEmpty(friendData.playerId) || string.IsNullOrEmpty(saveService.playerData.playerId)
        )
		{
			Sony.SonyLog.Warning(this, "Null object(s). Aborting transactional push.");
			return;
		}

        if (friendData.playerId == saveService.playerData.playerId)
        {
            //Do not send push to self
            return;
        }

        if (friendData.swrveIds == null)
        {
            //No Swrve IDs in friend Poco
            return;
        }

        // PassedFriend goes only to friends exactly one level index below: with the local
        // highestLevelCompletedIndex at 12, only friends at 11 qualify, and the message carries 13
        // (index + 1).
        if (currentType == NotificationType.PassedFriend && friendData.highestLevelCompletedIndex != saveService.playerData.highestLevelCompletedIndex - 1)
        {
            //friend is not the level lower than the current player.
            return;
        }

        if(currentType == NotificationType.HeartRequested ||
            currentType == NotificationType.HeartSent)
        {
            // For heart types the friend's facebookId must appear in idsToPush, which
            // SendNotifications has already required to be non-empty.
            if(!idsToPush.Contains(friendData.facebookId))
            {
                //friend is not in the push list.
                return;
            }
        }

        // The flag is saved on the first qualifying friend. Later SendNotifications calls stop at
        // the PlayerPrefs check, but the rest of the current batch still sends because that check
        // is not repeated here.
        if (currentType == NotificationType.NewFriendPlaying)
        {
            PlayerPrefs.SetInt("Sony_HasSentNewFriendPush", 1);
            PlayerPrefs.Save();
        }

        // Each non-empty push id gets its own TransactionalNotification on a new GameObject kept
        // across scene loads, so a friend with two ids receives two pushes.
        for (int i = 0; i < friendData.swrveIds.Count; i++)
        {
            if (string.IsNullOrEmpty(friendData.swrveIds[i]))
            {
                Sony.SonyLog.Error(this, "missing swrveId");
                continue;
            }

            GameObject newObj = new GameObject();
            DontDestroyOnLoad(newObj);
            TransactionalNotification transactionalScript = newObj.AddComponent<TransactionalNotification>();
            // An empty language is passed on as null.
            string lang = !string.IsNullOrEmpty(friendData.playerLanguage) ? friendData.playerLanguage : null;

            switch (currentType) 
			{
                case NotificationType.PassedFriend:
                    transactionalScript.SendPassedFriend(friendData.swrveIds[i], lang, localPlayerFirstName, saveService.playerData.highestLevelCompletedIndex + 1);
                    break;
                case NotificationType.NewFriendPlaying:                
                    transactionalScript.SendNewFriendPlaying(friendData.swrveIds[i], lang, localPlayerFirstName);
                    break;
                case NotificationType.HeartSent:
                    transactionalScript.SendSentHeart(friendData.swrveIds[i], lang, localPlayerFirstName);
                    break;
                case NotificationType.HeartRequested:
                    transactionalScript.SendRequestedHeart(friendData.swrveIds[i], lang, localPlayerFirstName);
                    break;
                case NotificationType.MivilinUnlocked:
                    transactionalScript.SendNewMivilin(friendData.swrveIds[i], lang, localPlayerFirstName, localizedMivilinName);
                    break;
                default:
                    Sony.SonyLog.Error(this, "Unaccounted for notification type: " + currentType.ToString() + ". Aborting push.");
                    break;
            }

            Sony.SonyLog.Log(this, "Sending " + currentType.ToString() + "\nTo player: " + friendData.facebookId + "\nSwrve ID: "
                + friendData.swrveIds[i] + "\nIn Language: " + friendData.playerLanguage + "\nFrom: " + localPlayerFirstName + ".");            
		}
	}
}
