/*
 * Defines an NPC that fills a hexagonal cluster of grid bubbles: one bubble is the center and the
 * bubbles around it act as its body. Only the center shows NPC art. OnTurnStart caches the
 * bubble's six neighbouring cells. When any part pops, it uses that cache to find the center and
 * pops all six cells around the center. The NPC id and center flag are written to level save data
 * and read back in Load. When the NPC drops, it flies toward its item slot on the gameplay HUD
 * instead of the base drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public class NpcBubble : BaseBubble, IHandleTurnStart
    {
        [SerializeField]
        GameObject m_bubbleArtPrefab;
        [SerializeField]
        ColorGameObjectPair[] popEffectPrefabPairs;
        [SerializeField]
        string m_npcId;
        /// <summary>
        /// Save-data key for the NPC id; GetSaveData, GetNpcId and Load all use it.
        /// </summary>
        const string npcKey = "npcId";

        public const string centerKey = "npcCenter";
        [SerializeField]
        TextMesh m_levelEditorText;
        bool m_isCenter = false;
        [SerializeField]
        MivilinDatabase m_mivilinDatabase;
        public string npcId
        {
            get { return m_npcId; }
            set
            {
                m_npcId = value;
                // The id is shown on the text label only when the active scene name contains
                // "leveleditor", ignoring case; in other scenes the label is cleared.
                bool isEditor = SceneManager.GetActiveScene().name.ToLower().Contains("leveleditor");
                if (isEditor) m_levelEditorText.text = m_npcId;
                else m_levelEditorText.text = string.Empty;
            }
        }
        public bool isCenter
        {
            get { return m_isCenter; }
            set
            {
                m_isCenter = value;
                // Non-center parts hide the art placement, so only one art instance shows per NPC.
                artPlacement.gameObject.SetActive(m_isCenter);
                if (m_isCenter)
                {
                    NPCBubbleArt npcBubbleArt = artPlacement.GetComponentInChildren<NPCBubbleArt>();
                    bool isDecoration = false;
                    MivilinData mivilinData;
                    if (m_mivilinDatabase.TryGetData(npcId, out mivilinData) && mivilinData.npcType == NpcType.DECORATION)
                    {
                        isDecoration = true;
                    }
                    // This assumes an NPCBubbleArt exists somewhere under artPlacement; the art it
                    // loads is chosen from npcId.
                    npcBubbleArt.SetNPC(npcId, isDecoration);
                }
            }
        }

        public override void OnSpawn()
        {
            // The bubble art is set before base spawn logic runs.
            SetArt(m_bubbleArtPrefab, artPlacement);
            base.OnSpawn();
        }

        /// <summary>
        /// Parts never count as poppable by themselves; they pop only through
        /// FindCenterAndPopNpcBubble.
        /// </summary>
        public override bool isPoppable { get { return false; } }

        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return BubbleColorMask.None;
            }
            // Ignores any color assignment and logs it, so the mask stays None.
            set
            {
                Debug.LogError("Food Bubble is ignoring bubbleColorMask " + value);
            }
        }

        public override System.Collections.Generic.Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = base.GetSaveData();
            saveData[npcKey] = npcId;
            saveData[centerKey] = isCenter;
            return saveData;
        }

        /// <summary>
        /// Returns null when the dictionary is null, the key is absent, or the stored value is not
        /// a non-empty string.
        /// </summary>
        public static string GetNpcId(Dictionary<string, object> bubbleData)
        {
            if (bubbleData == null)
            {
                LogIt.Error("NpcBubble", "GetNpcId got a null bubbleData");
                return null;
            }

            object loadedNpcId = null;
            if (bubbleData.TryGetValue(npcKey, out loadedNpcId))
            {
                var itemString = loadedNpcId as string;
                if (!string.IsNullOrEmpty(itemString))
                {
                    return itemString;
                }
            }
            return null;
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);

            object itemId = null;
            if (saveData.TryGetValue(npcKey, out itemId))
            {
                // A stored value that is not a string makes this cast throw; a null value sets
                // npcId to null.
                npcId = (string)itemId;
            }
            else
            {
                Debug.LogWarning("NpcBubble is missing item data. If this is an old bubble, please replace with one that has a mission item!");
            }
            object loadedIsCenter = null;
            if(saveData.TryGetValue(centerKey, out loadedIsCenter))
            {
                // isCenter is applied after npcId, so the art setup in its setter sees the loaded
                // id.
                isCenter = (bool)loadedIsCenter;
            }
            else
            {
                Debug.LogWarning("NpcBubble is saving wierd to level data.");
            }
        }

        /// <summary>
        /// Needs neighbors to have been filled by OnTurnStart whenever this bubble is not the
        /// center.
        /// </summary>
        void FindCenterAndPopNpcBubble()
        {
            NpcBubble nb = null;
            if (isCenter)
            {
                nb = this;
            }
            else
            {
                // The loop leaves nb holding the last cell it checked even when that cell is not
                // the center, so the check below tests isCenter again.
                for (int i = 0; i < neighbors.Length; i++)
                {
                    nb = board.GetCell(neighbors[i], 0) as NpcBubble;
                    if (nb != null && nb.isCenter) break;
                }
            }
            if (nb == null || !nb.isCenter)
            {
                LogIt.Error("NpcBubble", "Can't find the center!");
                return;
            }
            // Returns early if the center is already popped or scheduled, so a second part popping
            // in the same chain does not pop the cluster again.
            if (nb.isPopped || nb.isScheduledToPop) return;
            if (centerNeighbors == null)
            {
                // Allocated once on first use and reused for later pops.
                centerNeighbors = new VectorHex[6];
                for (int i = 0; i < centerNeighbors.Length; i++)
                {
                    centerNeighbors[i] = new VectorHex();
                }
            }
            nb.Position.GetNeighborsNonAlloc(centerNeighbors);
            for (int i = 0; i < centerNeighbors.Length; i++)
            {
                // Empty cells come back null and are skipped; every occupied cell around the
                // center is popped, including this part when it is not the center.
                IBubble bubble = board.GetCell(centerNeighbors[i], 0);
                if (bubble != null)
                {
                    bubble.Pop();
                }
            }
        }

        public override void Pop()
        {
            base.Pop();
            // The center search runs only when base.Pop left this bubble neither scheduled to pop
            // nor popped.
            if (isScheduledToPop || isPopped)
            {
                return;
            }
            FindCenterAndPopNpcBubble();
        }

        bool IsNeighbor(IBubble bubble)
        {
            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i].col == bubble.col && neighbors[i].row == bubble.row)
                {
                    return true;
                }
            }

            return false;
        }

        VectorHex[] neighbors = null;
        VectorHex[] centerNeighbors = null;
        /// <summary>
        /// Recomputes the six neighbour cells from the current col and row at the start of each
        /// turn, so the cache matches the bubble's position for that turn.
        /// </summary>
        public void OnTurnStart()
        {
            if (neighbors == null)
            {
                neighbors = new VectorHex[6];
                for (int i = 0; i < neighbors.Length; i++)
                {
                    neighbors[i] = new VectorHex();
                }
            }
            VectorHex TempVect = VectorHex.FromColumnRowCoordinates(col, row);
            VectorHex.GetNeighborsNonAlloc(TempVect, neighbors);
        }
        protected override IEnumerator DropSequenceRoutine()
        {
            // Moves the bubble to layer 10 for the rest of its drop.
            gameObject.layer = 10;
            const float dropTime = 1.25f;
            float yAcceleration = 0;

            float elapsedTime = 0f;
            const float finalScaleRatio = 0.3f;
            const float gravityScale = 2.0f;

            LannodexGameplayHud itemObjectiveHud = FindObjectOfType<LannodexGameplayHud>();
            // The target is the HUD slot for this NPC's item; when there is no slot, the bubble
            // uses the ordinary base drop instead.
            RectTransform targetTransform = itemObjectiveHud.itemObjectiveHud.GetItemTransform(npcId);
            if (targetTransform == null)
            {
                LogIt.Error("NpcBubble", "could not find a target for " + npcId);
                yield return StartCoroutine(base.DropSequenceRoutine());
                yield break;
            }

            // Scale shrinks linearly from 1.4 times to 0.3 times the current scale; for example,
            // halfway through (0.625 s) it is 0.85 times the original.
            Vector3 startScale = 1.4f * transform.localScale;
            Vector3 targetScale = finalScaleRatio * transform.localScale;
            while (elapsedTime < dropTime)
            {
                // Affect bubble with a fake gravity acceleration.
                yAcceleration += Physics2D.gravity.y * Time.deltaTime;
                Vector3 newPosition = transform.position;
                // yAcceleration builds up like a falling speed, at twice gravity, so the bubble
                // first falls under its own weight.
                newPosition.y += (gravityScale * yAcceleration * Time.deltaTime);

                float t = Interpolate.EaseInExpo(0, 1f, elapsedTime, dropTime);
                // The eased t starts near zero and rises steeply near the end, so the path begins
                // as a free fall and ends pulled onto the HUD target.
                transform.position = Vector3.Lerp(newPosition, targetTransform.position, t);

                t = Mathf.Clamp(elapsedTime / dropTime, 0, 1);
                transform.localScale = Vector3.Lerp(startScale, targetScale, t);

                elapsedTime += Time.deltaTime;
                yield return null;
                // Checked after every yield so a bubble destroyed mid-tween stops without touching
                // its transform.
                if (!gameObject.activeInHierarchy)
                {
                    LogIt.Error(this, "Unexpected destroy during tween.");
                    yield break;
                }
            }

            // Explicitly set final position.
            transform.position = targetTransform.position;

            // Let the position take effect at it's target.
            yield return null;
            if (!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Unexpected destroy between drop and pop.");
                yield break;
            }

            // Do the end animation, e.g. pop or fade
            yield return StartCoroutine(PopAnimationSequence());
            if (!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Unexpected destroy after drop and pop.");
                yield break;
            }

            // The drop-end event is sent only after the pop animation finishes with the object
            // still active.
            DispatchDropEndEvent();
        }
    }

}
