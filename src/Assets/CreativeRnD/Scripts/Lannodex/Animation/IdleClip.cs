// An idle animation of a Spine NPC and how often it is picked among the idles.
namespace QuameVio.Lannodex
{
    using System;

    [Serializable]
    public class IdleClip
    {
        public string name;
        public float weight = 1f;
    }
}
