// Letterboxes (or pillarboxes) its camera so the view keeps targetaspect (width / height) on any screen.
using UnityEngine;

namespace QuameVio.ExampleProject {
    [RequireComponent(typeof(Camera))]
    public class ForceAspectRatio : MonoBehaviour {
        public float targetaspect = 9f / 16f;

        private Camera m_camera;

        private void Start() {
            m_camera = GetComponent<Camera>();
            UpdateCameraRect();
        }

        /// <summary>
        /// Recomputed every frame so rotation or window resizing is followed.
        /// </summary>
        private void Update() {
            UpdateCameraRect();
        }

        private void UpdateCameraRect() {
            float windowaspect = (float)Screen.width / Screen.height;
            // Example: target 0.5625 on a 1080x2400 screen gives 0.45 / 0.5625 = 0.8, so the view
            // is 80% high, starting at y = 0.1.
            float scaleheight = windowaspect / targetaspect;

            if (scaleheight < 1f) {
                // Screen narrower than the target: bars above and below.
                m_camera.rect = new Rect(0f, (1f - scaleheight) / 2f, 1f, scaleheight);
            }
            else {
                // Screen wider than the target: bars left and right.
                float scalewidth = 1f / scaleheight;
                m_camera.rect = new Rect((1f - scalewidth) / 2f, 0f, scalewidth, 1f);
            }
        }
    }
}
