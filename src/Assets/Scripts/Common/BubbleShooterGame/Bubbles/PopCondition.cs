namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// What popped a bubble. A colour match (SharedColors) is read under several names by the special bubbles
    /// (Match, Matched, Pop, Shot, Primary): they are the same condition.
    /// </summary>
    public enum PopCondition
    {
        Normal = 0,
        SharedColors = 1,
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
