// Paints the NPC cluster of one NPC: the centre bubble (with the NPC's art) and its six neighbours, all with its npcId.
// Which NPC is this paintable's place among the ones NpcBubblePaintableGenerator made, in MivilinDatabase.GetAllNpcs order.
namespace QuameVio.Lannodex.LevelEditor
{
    using QuameVio.BubbleShooter;
    using QuameVio.BubbleShooter.LevelEditor;
    using UnityEngine;

    public class NpcBubblePaintable : BubblePaintable
    {
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        public string npcId
        {
            get
            {
                // The paintable's sibling index selects the NPC: index 2 maps to npcs[2], and an
                // index at or past the array length gives null, which OnClick rejects with an
                // error.
                var npcs = this.m_mivilinDatabase.GetAllNpcs();
                var index = this.transform.GetSiblingIndex();
                return index < npcs.Length ? npcs[index].mivilinId : null;
            }
        }

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var id = this.npcId;
            if (string.IsNullOrEmpty(id))
            {
                LogIt.Error(this, "No npc for paintable " + this.transform.GetSiblingIndex());
                return;
            }

            // The centre cell is painted first with isCenter true; each neighbour then gets the
            // same id with isCenter false.
            this.PaintNpcBubble(levelEditor, gridPosition, id, true);

            // The six slots are created first and then filled in place by GetNeighborsNonAlloc.
            var neighbors = new VectorHex[6];
            for (int i = 0; i < neighbors.Length; i++)
            {
                neighbors[i] = new VectorHex();
            }
            gridPosition.GetNeighborsNonAlloc(neighbors);
            foreach (var neighbor in neighbors)
            {
                // Neighbours off the board are skipped, so a cluster at an edge has fewer than
                // seven bubbles.
                if (levelEditor.board.IsValidGridPosition(neighbor))
                {
                    this.PaintNpcBubble(levelEditor, neighbor, id, false);
                }
            }
        }

        private void PaintNpcBubble(LevelEditor levelEditor, VectorHex gridPosition, string id, bool isCenter)
        {
            // GetBubble is called once per cell; if the paintable's type does not produce an
            // NpcBubble, the method returns before removing anything, leaving that cell as it was.
            var npcBubble = this.GetBubble(levelEditor) as NpcBubble;
            if (npcBubble == null)
            {
                Debug.LogError("Unable to get npc bubble type " + this.bubbleType);
                return;
            }

            // The cluster takes the whole cell.
            var oldBubbles = levelEditor.board.GetCells(gridPosition);
            // Existing bubbles are taken off the board and their GameObjects destroyed before the
            // new one is set.
            if (oldBubbles != null)
            {
                levelEditor.board.RemoveCells(gridPosition);
                foreach (var oldBubble in oldBubbles)
                {
                    Object.Destroy(oldBubble.gameObject);
                }
            }

            npcBubble.npcId = id;
            npcBubble.isCenter = isCenter;
            this.SetCell(levelEditor.board, gridPosition, npcBubble);
        }
    }
}
