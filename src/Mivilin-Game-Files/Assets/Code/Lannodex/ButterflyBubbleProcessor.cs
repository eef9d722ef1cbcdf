/*
 * A processor whose only member reports a fixed priority of 100.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ButterflyBubbleProcessor : IProcessor
    {
        public float Priority => 100;
    }
}
