// Draw order of an object's renderers: each keeps its order relative to the others, offset by sortingOrder * multiplier.
using UnityEngine;

namespace QuameVio.BubbleShooter {
    public class SortingOrder : MonoBehaviour {
        // Room for the renderers of one object between two consecutive sorting orders.
        public const int multiplier = 10;

        private Renderer[] m_renderers;
        private int[] m_baseOrders;

        private int m_sortingOrder;
        public int sortingOrder {
            get { return m_sortingOrder; }
            set {
                m_sortingOrder = value;
                ApplySortingOrder();
            }
        }

        private void ApplySortingOrder() {
            if (m_renderers == null) {
                m_renderers = GetComponentsInChildren<Renderer>(true);
                m_baseOrders = new int[m_renderers.Length];
                for (int i = 0; i < m_renderers.Length; i++) {
                    m_baseOrders[i] = m_renderers[i].sortingOrder;
                }
            }

            for (int i = 0; i < m_renderers.Length; i++) {
                if (m_renderers[i] != null) {
                    m_renderers[i].sortingOrder = m_sortingOrder * multiplier + m_baseOrders[i];
                }
            }
        }
    }
}
