namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble told when it scrolls onto or off the screen.
    /// </summary>
    public interface IHandleOnOffScreen
    {
        /// <summary>
        /// Enter and exit are separate calls, so the bubble can keep state between them.
        /// </summary>
        void HandleOnScreenEnter();
        void HandleOnScreenExit();
    }
}
