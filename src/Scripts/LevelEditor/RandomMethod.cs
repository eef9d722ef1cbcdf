namespace QuameVio.BubbleShooter
{
    // How a ColorRandomizer draws: PER_LEVEL keeps one colour for the whole level, the others draw anew each time.
    public enum RandomMethod
    {
        PER_LEVEL,
        PER_DRAW,
        Random
    }
}
