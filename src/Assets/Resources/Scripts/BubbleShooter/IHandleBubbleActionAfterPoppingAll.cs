namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A board bubble that acts once every bubble of the turn has finished popping.
    /// </summary>
    public interface IHandleBubbleActionAfterPoppingAll
    {
        void OnBubbleActionAfterPoppingAll();
    }
}
