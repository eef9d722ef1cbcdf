namespace QuameVio.BubbleShooter
{
    // The random groups of a level: random bubbles of one type take their colours from the same ColorRandomizer.
    public enum RandomType
    {
        Random_1,
        Random_2,
        Random_3,
        Random_4,
        Random_5,
        Random_6,
        Random_7,
        Random_8,
        Random_9,
        Random_10,
        Random_11,
        Random_12,
        Random_13,
        Random_14,
        Random_15
    }
}
