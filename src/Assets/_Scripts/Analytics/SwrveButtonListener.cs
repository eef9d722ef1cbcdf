// The game's listener for a Swrve in-app message's custom button (set by SonyInitializer): the button's action is a
// deep link (grant coins or rewards, a sale's purchase, show the shop…), processed while the game runs.
using Sony;
using SwrveUnity.Messaging;

public class SwrveButtonListener : ISwrveCustomButtonListener
{
    public void OnAction(string customAction)
    {
        SonyLog.Log(this, "In-app message button: " + customAction);
        Deeplinks.Process(customAction);
    }
}
