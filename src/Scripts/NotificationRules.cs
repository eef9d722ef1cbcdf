// Which push and local notifications are allowed, from the Swrve resource NOTIFICATION_RULES (all allowed by default).
public class NotificationRules
{
    public bool allow4hrRetention = true;
    public bool allowHeartsRefilled = true;
    public bool allowPapaHalfway = true;
    public bool allowPapaAlmost = true;
    public bool allowPapaImminent = true;
    public bool allowCoinsReady = true;
    public bool allowCoinBagReady = true;
    public bool allowPassedFriend = true;
    public bool allowSendHearts = true;
    public bool allowHeartsRequested = true;
    public bool allowUnlockedMivilin = true;
    public bool allowLteStarted = true;
    public bool allowNewFriendPlaying = true;
}
