/*
 * Creates one NPC paintable from a prefab per NPC returned by the database, placing each under a
 * grid layout. If the component is inactive in the hierarchy, it first reactivates itself and its
 * direct parent only, and logs a warning, because the editor looks for these paintables when it
 * builds its ViewModel.
 */
namespace QuameVio.Lannodex.LevelEditor
{
    using UnityEngine;
    using UnityEngine.UI;

    public class NpcBubblePaintableGenerator : MonoBehaviour
    {
        [SerializeField]
        private GridLayoutGroup m_paintableGrid;
        [SerializeField]
        private NpcBubblePaintable m_npcPaintablePrefab;
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        public void InstantiateNpcPaintables()
        {
            if (!this.gameObject.activeInHierarchy)
            {
                if (!this.gameObject.activeSelf)
                {
                    this.gameObject.SetActive(true);
                }

                var parent = this.transform.parent;
                if (!parent.gameObject.activeSelf)
                {
                    parent.gameObject.SetActive(true);
                }

                Debug.LogWarning("NpcBubblePaintables were inactive. It is possible LannodexLevelEditor will not find them!");
            }

            var lannodexGrid = this.m_paintableGrid.transform;
            foreach (var mivilinData in this.m_mivilinDatabase.GetAllNpcs())
            {
                var paintable = Object.Instantiate(this.m_npcPaintablePrefab, lannodexGrid);
                // Scale and position are reset after parenting, and the GridLayoutGroup then lays
                // the children out.
                paintable.transform.localScale = Vector3.one;
                paintable.transform.localPosition = Vector3.zero;
            }
        }
    }
}
