/*
 * Gives an NPC bubble its artwork by turning an NPC id into a prefab path under Resources, then
 * loading that prefab in the background and spawning it under this object. Awake builds the lookup
 * table from the serialized list, so SetNPC must not run before Awake. SetNPC looks the id up in
 * the NPC database and may swap it for a shared art key. It then starts LoadNPC, which waits for
 * the load and then places the prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class NPCBubbleArt : MonoBehaviour
    {
        [System.Serializable]
        public class ArtData
        {
            public string id;
            public string resourcePath;
        }

        /// <summary>
        /// Serialized source for m_artTable; each entry's id is the key SetNPC looks up.
        /// </summary>
        [SerializeField]
        ArtData[] m_artPrefabs;

        [SerializeField]
        MivilinDatabase m_mivilinDatabase;

        Dictionary<string,ArtData> m_artTable;

        void Awake()
        {
            // When two entries share an id, the later one overwrites the earlier, so the last
            // duplicate in the inspector wins.
            m_artTable = new Dictionary<string, ArtData>(m_artPrefabs.Length);
            for (int i=0; i < m_artPrefabs.Length; ++i)
            {
                m_artTable[m_artPrefabs[i].id] = m_artPrefabs[i];
            }
        }

        public void SetNPC(string npcId, bool isDecoration = false)
        {
            ArtData data = null;
            MivilinData mivilinData;
            // Ids missing from the database get no art at all, and nothing is logged.
            if (m_mivilinDatabase.TryGetData(npcId, out mivilinData))
            {
                // Decorations and golden gift boxes use one shared art entry per type instead of
                // per-NPC art.
                if (mivilinData.npcType == NpcType.DECORATION)
                {
                    npcId = "TrappedDecoration";
                }
                if (mivilinData.npcType == NpcType.GOLDENGIFTBOX)
                {
                    npcId = "TrappedGoldenGift";
                }
                if (!m_artTable.TryGetValue(npcId, out data))
                {
                    // Falls back to the "default" entry, so an unlisted id still gets art if that
                    // entry exists.
                    if(!m_artTable.TryGetValue("default", out data))
                    {
                        LogIt.ErrorFormat("NPCBubbleArt", "{0} missing ArtData and no \"default\" data set", npcId);
                    }
                }
                if (data != null && string.IsNullOrEmpty(data.resourcePath))
                {
                    LogIt.ErrorFormat("NPCBubbleArt", "{0} missing resourcePath", npcId);
                }
                // Uses the shared runner when one exists; otherwise the load runs as a coroutine
                // on this component.
                if (CoroutineRunner.Instance != null)
                {
                    CoroutineRunner.Instance.StartCoroutine(LoadNPC(data));
                }
                else
                {
                    StartCoroutine(LoadNPC(data));
                }
            }

        }

        IEnumerator LoadNPC(ArtData data)
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>(data.resourcePath);
            yield return request;
            // Waits one more frame after the load completes before reading the asset.
            yield return null;

            var prefab = request.asset as GameObject;
            if (prefab == null)
            {
                LogIt.ErrorFormat("NPCBubbleArt", "Cannot load {0} from Resources", data.resourcePath);
                yield break;
            }
            // Parented to this transform at its current position, so the art follows the bubble.
            Instantiate(prefab, transform.position, Quaternion.identity, transform);
        }
    }
}
