/*
 * A tappable bag sets its animator flag, then reports the tap to the single handler passed to
 * Init.
 */
using System;

using UnityEngine;

namespace QuameVio.Lannodex
{
    public class CoinMineBag : MonoBehaviour
    {
        private event Action<CoinMineBag> OnTapEvent;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private string m_animatorTrigger = "Pop";

        public void CallTapEvent()
        {
            m_animator.SetBool(m_animatorTrigger, true);
            OnTapEvent?.Invoke(this);
        }

        public void Init(Action<CoinMineBag> onTap)
        {
            // Assignment replaces any earlier handler instead of adding one.
            OnTapEvent = onTap;
        }
    }
}
