/*
 * Animator popup that clears isOn at outro start and does nothing at outro end, skipping the base
 * handling.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

public class DimPopup : AnimatorPopup
{
    protected override void OnOutroStart()
    {
        isOn = false;
    }

    protected override void OnOutroEnd()
    {
    }
}
