// The game's listener for Swrve in-app messages (set by SonyInitializer): a message on screen puts IAM in DISPLAYED,
// so the map holds back play and the back button; its dismissal hands back to IAM.
using Sony;
using SwrveUnity.Messaging;

public class SwrveMessageListener : ISwrveMessageListener
{
    public void OnShow(SwrveMessageFormat format)
    {
        SonyLog.Log(this, "In-app message showing");
        IAM.InAppMessageStatus = IAMState.DISPLAYED;
    }

    public void OnDismiss(SwrveMessageFormat format)
    {
        SonyLog.Log(this, "In-app message dismissed");
        IAM.Dismiss();
    }
}
