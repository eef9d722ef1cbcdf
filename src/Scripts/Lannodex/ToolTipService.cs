// The scene's tool tips: one instance per key, made from the prefab of that name, opened at a world position.
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ToolTips
{
    public class ToolTipService : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this and OnDestroy clears it, but only for the instance that holds it. A
        /// second service logs an error and still takes over.
        /// </summary>
        public static ToolTipService instance { get; private set; }

        [SerializeField]
        private List<ToolTipBase> m_toolTipPrefabs;

        /// <summary>
        /// Holds the created tool tips by key, so each key is instantiated at most once while its
        /// object lives.
        /// </summary>
        private readonly Dictionary<string, ToolTipBase> m_toolTips = new Dictionary<string, ToolTipBase>();

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                LogIt.Error(this, "Another ToolTipService already exists");
            }
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public T GetToolTip<T>(string key) where T : ToolTipBase
        {
            ToolTipBase toolTip;
            // A missing entry, or one whose object has been destroyed (Unity's null check), is
            // rebuilt from the prefab whose name equals the key.
            if (!m_toolTips.TryGetValue(key, out toolTip) || toolTip == null)
            {
                ToolTipBase prefab = m_toolTipPrefabs == null ? null : m_toolTipPrefabs.Find(p => p != null && p.name == key);
                if (prefab == null)
                {
                    LogIt.Error(this, "No tool tip prefab named " + key);
                    return null;
                }
                toolTip = Instantiate(prefab, transform);
                // The new tool tip is parented to this service and left inactive until OpenAt.
                toolTip.gameObject.SetActive(false);
                m_toolTips[key] = toolTip;
            }

            T typedToolTip = toolTip as T;
            // A wrong type logs an error and returns null, but the instance stays cached under the
            // key.
            if (typedToolTip == null)
            {
                LogIt.Error(this, "Tool tip " + key + " is not a " + typeof(T));
            }
            return typedToolTip;
        }

        public void OpenAt(ToolTipBase toolTip, Vector3 position)
        {
            if (toolTip == null)
            {
                LogIt.Error(this, "Cannot open a null tool tip");
                return;
            }
            // GetToolTip leaves tool tips inactive, so the object is activated before Open is
            // called.
            toolTip.gameObject.SetActive(true);
            toolTip.Open(position);
        }
    }
}
