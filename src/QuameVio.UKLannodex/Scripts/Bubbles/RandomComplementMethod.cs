namespace QuameVio.BubbleShooter
{
    // Whether a random bubble takes a colour other than its randomizer's: never, one kept colour (Once), or anew each time (Each).
    public enum RandomComplementMethod
    {
        Never,
        Once,
        Each
    }
}
