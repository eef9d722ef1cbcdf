using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    // One bubble of a level: its type (the BubbleDatabase id) and its save data (IBubble.GetSaveData / Load).
    [Serializable]
    public class BubbleTypeBubbleDataPair
    {
        public int bubbleType;
        public Dictionary<string, object> bubbleData;

        public static BubbleTypeBubbleDataPair FromBubble(IBubble bubble)
        {
            var pair = new BubbleTypeBubbleDataPair();
            pair.bubbleType = bubble.bubbleType;
            pair.bubbleData = bubble.GetSaveData();
            return pair;
        }
    }
}
