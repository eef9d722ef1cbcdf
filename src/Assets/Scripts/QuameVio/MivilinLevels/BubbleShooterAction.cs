using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Base of the PlayMaker actions on the bubble shooter's FSM: gives them the shooter the FSM lives on and the
    /// gameplay HUD.
    /// </summary>
    public abstract class BubbleShooterAction : FsmStateAction
    {
        private BubbleShooter m_bubbleShooter;
        private BaseGameplayHUD m_gameplayHud;

        protected BubbleShooter bubbleShooter
        {
            get
            {
                if (m_bubbleShooter == null && Owner != null)
                {
                    m_bubbleShooter = Owner.GetComponent<BubbleShooter>();
                }
                return m_bubbleShooter;
            }
        }

        protected BaseGameplayHUD gameplayHud
        {
            get
            {
                if (m_gameplayHud == null)
                {
                    m_gameplayHud = Object.FindObjectOfType<BaseGameplayHUD>();
                }
                return m_gameplayHud;
            }
        }

        public override void OnEnter()
        {
            m_bubbleShooter = null;
            m_gameplayHud = null;
        }
    }
}
