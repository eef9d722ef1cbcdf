/*
 * Keeps one-shot, static flags per booster type: SetBlockincrement arms a flag, and the next
 * ShouldBlockIncrement call for that type reports true and clears it. Because the flags are
 * static, they are shared by every instance and stay set until consumed.
 */
using UnityEngine;

public class RewardedBoosterHelper : MonoBehaviour
{
    static bool blockAimlineIncrement = false;
    static bool blockMoreBubblesIncrement = false;
    static bool blockQueueExtendIncrement = false;
    static bool blockSuperFillIncremenet = false;
    static bool blockRainbowBubbleIncrement = false;

    /// <summary>
    /// Reads and resets the flag in one step, so one set blocks exactly one later check and the
    /// following check returns false; types with no case here always return false.
    /// </summary>
    public static bool ShouldBlockIncrement(BoosterType type)
    {
        var flag = false;
        switch (type)
        {
            case BoosterType.MoreBubbles:
                flag = blockMoreBubblesIncrement;
                blockMoreBubblesIncrement = false;
                break;
            case BoosterType.QueueExtend:
                flag = blockQueueExtendIncrement;
                blockQueueExtendIncrement = false;
                break;
            case BoosterType.RainbowBubble:
                flag = blockRainbowBubbleIncrement;
                blockRainbowBubbleIncrement = false;
                break;
            case BoosterType.SuperFill:
                flag = blockSuperFillIncremenet;
                blockSuperFillIncremenet = false;
                break;
        }
        return flag;
    }
    /// <summary>
    /// Setting a flag that is already set changes nothing, so repeated calls before a check still
    /// block only one increment.
    /// </summary>
    public static void SetBlockincrement(BoosterType type)
    {
        switch (type)
        {
            case BoosterType.MoreBubbles:
                blockMoreBubblesIncrement = true;
                break;
            case BoosterType.QueueExtend:
                blockQueueExtendIncrement = true;
                break;
            case BoosterType.RainbowBubble:
                blockRainbowBubbleIncrement = true;
                break;
            case BoosterType.SuperFill:
                blockSuperFillIncremenet = true;
                break;
        }
    }
}
