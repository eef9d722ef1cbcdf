namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// What popped a bubble. A colour match (SharedColors) is read under several names by the special bubbles
    /// (Normal, Match, Matched, Pop, Shot, Primary): they are the same condition. None: no reason set.
    /// </summary>
    public enum PopCondition
    {
        None = 0,
        SharedColors = 1,
        Normal = SharedColors,
        Match = SharedColors,
        Matched = SharedColors,
        Pop = SharedColors,
        Shot = SharedColors,
        Primary = SharedColors,
        BubbleType = 2,
        Chained = 3,
        ActionBubbleAffected = 4,
        Link = 5
    }
}
