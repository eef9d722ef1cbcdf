/*
 * A tappable coin bag that shows a floating "+N" label when tapped. Init stores the tap callback,
 * NPC id and coin count and resets the label. CallTapEvent plays the pop animation and label
 * tween, then passes this bag to the callback. Init must run first, or a tap has no callback and
 * the default count.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


namespace QuameVio.Lannodex
{
    public class CoinBag : MonoBehaviour
    {
        /// <summary>
        /// Used as a bool parameter name through SetBool, not as an Animator trigger.
        /// </summary>
        [SerializeField] string m_animatorTrigger = "Pop";
        [SerializeField] Animator m_animator;
		[SerializeField] Text	 m_coinBagCountText;

		public int coinCount { get; set; }

        public string NpcId { get; private set; }
        event Action<CoinBag> OnTapEvent;

        public void CallTapEvent()
        {
            AnimateBagAway();

            if (OnTapEvent != null)
            {
                OnTapEvent(this);
            }
        }

		public void AnimateBagAway()
		{
			AnimateCoinBagCountText();
			m_animator.SetBool(m_animatorTrigger, true);
		}

        public void Init (Action<CoinBag> onTap, string npcId, int coinsInBag = 10)
        {
            OnTapEvent = onTap;
            if(m_coinBagCountText != null)
            {
                m_coinBagCountText.rectTransform.anchoredPosition = Vector2.zero;
                // Restores full opacity, since the previous tap faded the label to zero.
                m_coinBagCountText.CrossFadeAlpha(1, .01f, true);
                m_coinBagCountText.text = string.Empty;
            }

            coinCount = coinsInBag;

            // An empty id is logged and NpcId keeps its previous value, which is null on first
            // use.
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "null or empty npcId");
            }
            else
            {
                NpcId = npcId;
            }
        }

		private void AnimateCoinBagCountText()
		{
			if (m_coinBagCountText == null)
				return;

			m_coinBagCountText.text = "+" + coinCount;

			// The label rises 150 units and fades out over 3 seconds. Over 2 seconds it scales to
			// 1.5 with an OutBack ease.
			m_coinBagCountText.rectTransform.DOAnchorPosY(150f, 3f);
			m_coinBagCountText.rectTransform.DOScale(1.5f, 2f).SetEase( Ease.OutBack ).SetLoops(1, LoopType.Yoyo);
			m_coinBagCountText.DOFade(0, 3f);
		}
    }   //End Class
} //End Namespace
