using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sony
{
    /// <summary>
    /// This holds one shared in-app-message state, checked by callers to avoid showing a message
    /// while another is in progress.
    /// </summary>
    public class IAM : MonoBehaviour
    {
        // Put this in Initializer aka top-level component
        // It keeps IAMs from trying to show while playing other IAMs
        // and will set it back to the idle if it times out
        private static Action<bool> onInAppMessageDismissed;
        private static IAM instance;
        public static IAMState InAppMessageStatus = IAMState.IDLE;
        public static string lastRequestor;
        private SwrveComponent swrveComp;

        public void Init()
        {
            // The first instance to call Init wins. Later calls leave the static reference
            // unchanged.
            if (instance != null)
            {
                return;
            }

            instance = this;
        }

        public static void Request(
            string trigger, Dictionary<string, string> payload = null, Action<bool> onDismissed = null,
            string requestor = null)
        {
            lastRequestor = requestor;
            // Only one dismiss callback is kept. A new Request replaces a pending caller's
            // callback, so the earlier one is never called.
            onInAppMessageDismissed = onDismissed;
            InAppMessageStatus = IAMState.CHECKING;
            SonyLog.Log(instance, "Firing IAM Trigger: " + trigger);
            try
            {
                SwrveComponent.Instance.SDK.NamedEvent(trigger, payload);
            }
            catch (NullReferenceException)
            {
                LogIt.Error("IAM", "SwrveComponent.Instance.SDK.NamedEvent caused a NullReferenceException");
            }
            // Every Request starts its own timeout, so overlapping requests can each call Dismiss.
            instance.StartCoroutine(instance.Timeout());
        }

        IEnumerator Timeout()
        {
            yield return null; // One frame for the OnMessageShowing event get processed, if the IAM is to appear
            yield return null;
            yield return null;
            yield return null;
            // If nothing has set the state to DISPLAYED within four frames, the request is treated
            // as not shown and the state is reset to idle.
            if (InAppMessageStatus != IAMState.DISPLAYED)
                Dismiss();
        }

        public static void Dismiss()
        {
           instance.StartCoroutine(instance.DismissCR());
        }

        IEnumerator DismissCR()
        {
            yield return null; // One frame for the OnMessageDismissed event get processed

            // Anyone can push remote notification that activates IAM. This remote notification's onDismissed action 
            // is null because it's not the last requestor. However, able to show the IAM. So we need to kick ourselves
            // out of Checking state.
            // The onInAppMessageDismissed action should cause a snap back to menu regardless of win or lose
            Action<bool> dismissed = onInAppMessageDismissed;
            bool wasDisplayed = InAppMessageStatus == IAMState.DISPLAYED;
            // The callback is cleared and the state set to IDLE before the call, so a Request made
            // from inside the callback is not wiped out.
            onInAppMessageDismissed = null;
            InAppMessageStatus = IAMState.IDLE;
            if (dismissed != null)
            {
                dismissed(wasDisplayed);
            }
        }
    }
}
