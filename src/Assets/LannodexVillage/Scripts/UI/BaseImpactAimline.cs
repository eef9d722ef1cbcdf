/*
 * Shows pooled overlay objects where an aimed shot will land. The public draw call clears earlier
 * overlays, then hands drawing to a subclass, which spawns overlays through the helper that
 * records them. Clearing lets the subclass clean up first, then returns each recorded overlay to
 * the pool.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

public abstract class BaseImpactAimline : MonoBehaviour
{
    /// <summary>
    /// Overlays spawned since the last clear; only ClearImpactAimline empties it.
    /// </summary>
    protected List<GameObject> m_activeImpacts = new List<GameObject>();

    protected abstract void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation);
    protected abstract void DoClearImpactAimline(BubbleLauncher bubbleLauncher);

    public void DrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Clearing first stops overlays from piling up when the aim is redrawn each frame.
        ClearImpactAimline(bubbleLauncher);
        DoDrawImpactAimline(bubbleLauncher,aimLinePoints,impactWorldPoint,impactBoardLocation);
    }

    public void ClearImpactAimline(BubbleLauncher bubbleLauncher)
    {
        DoClearImpactAimline(bubbleLauncher);

        if (m_activeImpacts.Count > 0)
        {
            for (int i = 0; i < m_activeImpacts.Count; i++)
            {
                PoolManager.PoolObject(m_activeImpacts[i]);
            }
            m_activeImpacts.Clear();
        }
    }

    protected void CreateBubbleOverlayObject(BubbleArtPoolable sourcePrefab, VectorHex boardPosition, IBoard board)
    {
        GameObject loadedEmptyBubbleSingleton = PoolManager.GetInstance(sourcePrefab.gameObject);
        loadedEmptyBubbleSingleton.transform.position = board.GetWorldPosition(boardPosition);
        // Passing true keeps the world position set just above, so the overlay stays on the board
        // cell after parenting.
        loadedEmptyBubbleSingleton.transform.SetParent(transform,true);
        m_activeImpacts.Add(loadedEmptyBubbleSingleton);
    }
}
