/*
 * Compares the bubble's world y with the world y of the screen's bottom and top edges as the main
 * camera maps them. A handler that is not an IBubble, or a scene with no main camera, counts as
 * off screen.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Tells whether a board bubble is inside the camera's view.
    /// </summary>
    public static class BoardOnScreenDetector
    {
        public static bool IsOnScreen(IHandleOnOffScreen handler)
        {
            var bubble = handler as IBubble;
            var camera = Camera.main;
            if (bubble == null || camera == null)
            {
                return false;
            }

            float y = bubble.gameObject.transform.position.y;
            float topOfScreen = camera.ScreenToWorldPoint(Vector3.up * Screen.height).y;
            float bottomOfScreen = camera.ScreenToWorldPoint(Vector3.zero).y;
            // Both bounds are strict, so a bubble exactly on an edge is off screen. Only y is
            // tested, so x never matters.
            return y < topOfScreen && y > bottomOfScreen;
        }
    }
}
