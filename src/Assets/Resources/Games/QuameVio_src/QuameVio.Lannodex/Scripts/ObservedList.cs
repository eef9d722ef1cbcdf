using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    // A List that tells when one of its items is replaced through the indexer.
    [Serializable]
    public class ObservedList<T> : List<T>
    {
        public event Action<int> Changed = delegate { };

        public new T this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                base[index] = value;
                Changed(index);
            }
        }
    }
}
