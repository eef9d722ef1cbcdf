using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    // A level as the game plays it and the level editor edits it, whatever file it was read from.
    public interface ILevelData
    {
        event Action<int> BubbleCountChangedEvent;

        string GameMode { get; set; }

        string version { get; }

        int rowCount { get; set; }

        List<BubbleTypeBubbleDataPair> bubbles { get; set; }

        short bubbleCount { get; set; }

        ColorWeightPair[] colorWeights { get; set; }

        ObservedList<BubbleColorMask> startingBubbles { get; }

        ColorRandomizer[] colorRandomizers { get; }

        int starScore1 { get; }

        int starScore2 { get; }

        int starScore3 { get; }

        LannodexLevelData LannodexData { get; }
    }
}
