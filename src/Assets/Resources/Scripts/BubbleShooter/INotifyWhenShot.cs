namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble that wants to know when the launcher shoots it.
    /// </summary>
    public interface INotifyWhenShot
    {
        void NotifyShot();
    }
}
