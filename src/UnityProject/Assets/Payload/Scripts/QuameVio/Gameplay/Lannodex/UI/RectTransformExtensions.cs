// Whether a UI rect is (at least partly) on the screen of a camera, e.g. a scrolled pane item.
using UnityEngine;

namespace QuameVio.Lannodex
{
    public static class RectTransformExtensions
    {
        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
            Vector3[] worldCorners = new Vector3[4];
            rectTransform.GetWorldCorners(worldCorners);

            for (int i = 0; i < worldCorners.Length; i++)
            {
                Vector3 screenCorner = camera.WorldToScreenPoint(worldCorners[i]);
                if (screenBounds.Contains(screenCorner))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
