/*
 * Closes the popup by itself: when the intro ends it starts a coroutine that waits 1.3 seconds and
 * then calls the close handler OnCloseClicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class BossBeatenPopup : ClosePopup
    {
        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            StartCoroutine(ClosePopupAfterDelay(1.3f));
        }

        /// <summary>
        /// The 3-second default is not used by the shown code, because the only call passes 1.3.
        /// </summary>
        private IEnumerator ClosePopupAfterDelay(float delay = 3f)
        {
            yield return new WaitForSeconds(delay);
            OnCloseClicked();
        }
    }
}
