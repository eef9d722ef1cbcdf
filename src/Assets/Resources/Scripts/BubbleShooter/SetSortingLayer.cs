// Puts all of an object's renderers on one sorting layer.
using UnityEngine;

namespace QuameVio.BubbleShooter {
    public class SetSortingLayer : MonoBehaviour {
        private string m_sortingLayer;
        public string sortingLayer {
            get { return m_sortingLayer; }
            set {
                m_sortingLayer = value;
                foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true)) {
                    childRenderer.sortingLayerName = m_sortingLayer;
                }
            }
        }
    }
}
