using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The bubble managers the shooter updates every frame and tells about every landing.
    /// </summary>
    public class BubbleManagerCollection : IEnumerable<IBubbleManager>
    {
        private readonly List<IBubbleManager> m_bubbleManagers = new List<IBubbleManager>
        {
            new ColorClearBoosterBubbleManager()
        };

        public IEnumerator<IBubbleManager> GetEnumerator()
        {
            return m_bubbleManagers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
