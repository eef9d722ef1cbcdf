// A Spine animation that plays only with some chance (0..1), e.g. a reaction to a hit or a miss.
using System;

namespace QuameVio.Lannodex
{
    [Serializable]
    public struct SometimesClip
    {
        public string name;
        public float chance;
    }
}
