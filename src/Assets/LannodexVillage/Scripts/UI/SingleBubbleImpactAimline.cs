using QuameVio.BubbleShooter;
using UnityEngine;

public class SingleBubbleImpactAimline : BaseImpactAimline
{
    [SerializeField] private BubbleArtPoolable m_impactEmptyArtwork;

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher,Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        //Center line at impact point
        Debug.DrawLine(impactWorldPoint, impactWorldPoint - Vector2.down, Color.blue);
        
        // Create the single bubble overlay at the impact location
        CreateBubbleOverlayObject(m_impactEmptyArtwork,impactBoardLocation,bubbleLauncher.board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    {
    }
}
