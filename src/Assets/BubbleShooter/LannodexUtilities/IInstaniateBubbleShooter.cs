using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Announces the bubble shooter once the game has instantiated it.
    /// </summary>
    public interface IInstaniateBubbleShooter
    {
        event Action<BubbleShooter.BubbleShooter> BubbleShooterInstantiated;
    }
}
