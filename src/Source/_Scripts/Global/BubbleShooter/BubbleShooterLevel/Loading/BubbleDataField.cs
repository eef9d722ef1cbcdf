namespace QuameVio.BubbleShooter
{
    // Keys of a bubble's save data that the FlatBuffers level keeps in its one string field.
    public enum BubbleDataField
    {
        /// <summary>
        /// Keys of stored level data; renaming a member may make saved data unreadable by that
        /// name.
        /// </summary>
        item,
        npcId
    }
}
