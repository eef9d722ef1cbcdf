/*
 * Component that exposes a single public bubble shooter reference and has no behaviour.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ExampleProject {
    public class SegmentedBubbleShooterInitializer : MonoBehaviour {
        public BubbleShooter.BubbleShooter bubbleShooter;
    }
}
