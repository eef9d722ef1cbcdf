/*
 * Component holding an Inspector-assigned LannodexGameplayHud reference, read through a private
 * property.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class LannodexGameplayHudTester : MonoBehaviour {

        [SerializeField]
        LannodexGameplayHud m_hud;

        private LannodexGameplayHud hud { get { return this.m_hud; } }
    }
}
