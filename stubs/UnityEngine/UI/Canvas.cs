// Stand-in for UnityEngine Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility (Unity UI module): stored values, simple geometry.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }

        // Nothing is laid out or drawn, so there is nothing pending to update.
        public static void ForceUpdateCanvases()
        {
        }
    }

    // Selectable.IsInteractable reads interactable and ignoreParentGroups (Unity's rule).
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    // Holds the alpha a Graphic is drawn with (Graphic.CrossFadeAlpha fades it).
    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;

        public void SetAlpha(float alpha) { m_Alpha = alpha; }

        public float GetAlpha() { return m_Alpha; }
    }

    public static class RectTransformUtility
    {
        // The rect's world corners seen through cam (screen = world x/y when cam is null, as for an overlay canvas),
        // tested as a screen-space box; rects are taken as unrotated.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
            {
                return false;
            }
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 p = cam != null ? cam.WorldToScreenPoint(corner) : corner;
                xMin = Mathf.Min(xMin, p.x);
                xMax = Mathf.Max(xMax, p.x);
                yMin = Mathf.Min(yMin, p.y);
                yMax = Mathf.Max(yMax, p.y);
            }
            return screenPoint.x >= xMin && screenPoint.x <= xMax && screenPoint.y >= yMin && screenPoint.y <= yMax;
        }
    }
}
