/*
 * Runs a popup that reveals a newly unlocked collection character. When the intro ends, a bubble
 * showing the character's localized name and icon flies from an origin transform to the centre and
 * grows, and then the unlock button becomes clickable. A click, or the back button, shakes the
 * bubble and then bursts it. A coroutine then loads either an animated or a static graphic
 * instance under m_animParent, scales it in, hands it to the NpcLoadedEvent listener, sends
 * analytics and closes the popup two seconds later. SetOriginPoint and InitializePopup must run
 * before the intro ends, because the bubble flight reads the origin point and the id they store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


namespace QuameVio.Lannodex
{

    public class MivilinUnlockPopup : QuameVio.BubbleShooter.ClosePopup
    {
        #region Fields

        /// <summary>
        /// Wraps the private event so that subscribing while a listener is already attached logs an
        /// error, though the new listener is still added.
        /// </summary>
        public event Action<ICollectionAnimationController> NpcLoadedEvent
        {
            add
            {
                if (m_npcLoadedEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to NpcLoadedEvent");
                }
                m_npcLoadedEvent += value;
            }

            remove
            {
                m_npcLoadedEvent -= value;
            }
        }

        /// <summary>
        /// Invoked once per unlock with m_animInstance, which is null if loading failed.
        /// </summary>
        private event Action<ICollectionAnimationController> m_npcLoadedEvent;

        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        [SerializeField]
        private IconDatabase m_iconDatabase;

        [SerializeField]
        private RectTransform m_animParent;

        [SerializeField]
        private GameObject m_mivilinUnlockBubble;

        [SerializeField]
        private GameObject m_mivilinHandObject;

        [SerializeField]
        private Button m_unlockButton;

        [SerializeField]
        private GameObject m_mivilinUnlockTextObject;

        [SerializeField]
        private GameObject m_mivilinPopEffect;

        [SerializeField]
        private AudioClip m_unlockSfx;
		
		[SerializeField]
        private Image m_mivilinBubbleImage;
		
		[SerializeField]
        private Text m_mivilinBubbleText;
		
        /// <summary>
        /// World-space start point of the bubble flight, read in
        /// AnimateMivilinUnlockBubbleToCenter.
        /// </summary>
        private Transform m_originPoint;

        private string m_currentMivilinId;
        private ICollectionAnimationController m_animInstance;
        /// <summary>
        /// Stops repeated clicks or back presses from restarting the shake and the load coroutine.
        /// </summary>
        private bool m_isUnlocking;
        private CollectionNpcAnimationLoader animLoader;
        private CollectionNpcGraphicLoader animGraphicLoader;

        #endregion Fields

        #region Methods

        public override void ClearListeners()
        {
            // A warning only, because callers are expected to have unsubscribed before the popup
            // clears its listeners.
            if (m_npcLoadedEvent != null)
            {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }
            m_npcLoadedEvent = null;
            base.ClearListeners();
        }

        public void SetOriginPoint(Transform originPoint)
        {
            m_originPoint = originPoint;
        }

        public void InitializePopup(string mivilinId)
        {
            // Stored for the click handler and the coroutine, which run after the intro.
            m_currentMivilinId = mivilinId;

            // Blocks all input through InputLocker while the unlock sequence plays.
            BubbleShooter.InputLocker.allowedInputs = BubbleShooter.InputLocker.Inputs.NONE;
            m_mivilinUnlockBubble.SetActive(false);
            m_mivilinHandObject.SetActive(false);
            m_unlockButton.interactable = false;
            m_mivilinUnlockTextObject.SetActive(false);
            m_mivilinPopEffect.SetActive(false);
            // Paired with RemoveListener in OnOutroEnd, so each showing subscribes once.
            m_unlockButton.onClick.AddListener(HandleUnlockButtonClickEvent);
            m_isUnlocking = false;
            m_mivilinBubbleText.text = m_mivilinDatabase.GetLocalizedName(mivilinId);
            m_mivilinBubbleImage.sprite = m_iconDatabase.GetIcon(m_mivilinDatabase.GetBubbleIconName(mivilinId));

            // Clears any instance left over from an earlier showing before the popup reappears.
            DestroyCurrentAnim();
        }

        protected override void OnOutroEnd()
        {
            DestroyCurrentAnim();
            m_unlockButton.onClick.RemoveListener(HandleUnlockButtonClickEvent);
            base.OnOutroEnd();
        }

        protected override void OnIntroEnd()
        {
            // The base intro handling runs first, then the bubble starts moving.
            base.OnIntroEnd();
            AnimateMivilinUnlockBubbleToCenter();
        }

        private void Awake()
        {
            animLoader = new CollectionNpcAnimationLoader(this);
            animGraphicLoader = new CollectionNpcGraphicLoader(this);
        }

        private void PlaySFX()
        {
            if (m_unlockSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_unlockSfx);
            }
        }

        private void AnimateMivilinUnlockBubbleToCenter()
        {
            if (m_mivilinUnlockBubble == null)
            {
                LogIt.Error(this, "MivilinUnlockPopup cannot AnimateMivilinUnlockBubbleToCenter because we have a null m_mivilinUnlockBubble.");
                return;
            }

            m_mivilinUnlockBubble.SetActive(true);

            if (m_mivilinUnlockBubble.transform != null)
            {
                // Copies the origin's world position, then tweens to local zero (the parent's
                // centre) while scale goes from 0.25 to 4, a 16x growth, both over one second.
                m_mivilinUnlockBubble.transform.position = m_originPoint.transform.position;
                m_mivilinUnlockBubble.transform.localScale = Vector3.one * 0.25f;

                m_mivilinUnlockBubble.transform.DOLocalMove(Vector3.zero, 1f).SetEase(Ease.OutQuart);
                // Only the scale tween's completion continues the sequence; both tweens last one
                // second.
                m_mivilinUnlockBubble.transform.DOScale(new Vector3(4f, 4f, 4f), 1f).OnComplete(HandleMivilinUnlockBubbleAnimComplete);
            }
        }

        private void HandleMivilinUnlockBubbleAnimComplete()
        {
            // Snaps the bubble exactly to centre, whatever state the move tween ended in.
            m_mivilinUnlockBubble.transform.localPosition = Vector3.zero;
            m_mivilinHandObject.SetActive(true);
            m_unlockButton.interactable = true;
        }

        private void HandleUnlockButtonClickEvent()
        {
            LogIt.Log("Click Event Starting up");
            if (m_isUnlocking)
            {
                return;
            }
            PlaySFX();
            m_isUnlocking = true;

            // Swells the bubble from 4 to 4.5 while it shakes for one second with a rotation
            // strength of 20 and vibrato 10, with no fade-out.
            m_mivilinUnlockBubble.transform.DOScale(new Vector3(4.5f, 4.5f, 4.5f), 1f);
            m_mivilinUnlockBubble.transform.DOShakeRotation(1f, 20f, 10, 10f, false).OnComplete(HandleBubbleShakeDoneEvent);
        }

        private void HandleBubbleShakeDoneEvent()
        {
            m_mivilinPopEffect.SetActive(true);
            m_mivilinUnlockBubble.SetActive(false);
            m_mivilinHandObject.SetActive(false);
            m_unlockButton.interactable = false;
            // The load starts only after the shake finishes, so the pop effect is visible while
            // the coroutine waits.
            StartCoroutine(InstantiateAnimRoutine(m_currentMivilinId));
        }

        //
        //COROUTINES
        //

        private IEnumerator InstantiateAnimRoutine(string npcId)
        {
            LogIt.Log("Trying to drop animation");
            yield return new WaitForSeconds(0.6f);//Wait for the bubble to burst

            MivilinData sd;
            // When the id is unknown, the popup closes at once without the two-second display.
            if (m_mivilinDatabase.TryGetData(npcId, out sd))
            {
                CollectionNpcAnimationData? npcAnimationData = m_mivilinDatabase.GetAnimData(npcId);

                if (npcAnimationData == null)
                {
                    LogIt.Error(this, "null npcAnimationData");
                    DispatchCloseEvent();
                    yield break;
                }

                //
                // Get our animation
                //
                if (sd.npcType == NpcType.Animated)
                {
                    AnimationResourceRequest animRequest = animLoader.GetAnimInstanceAsync(npcId, npcAnimationData.Value, m_animParent);

                    if (animRequest == null)
                    {
                        LogIt.Error("MivilinUnlockPopup", "null animRequest");
                        DispatchCloseEvent();
                        yield break;
                    }

                    // The instance is read from the request only after the coroutine has yielded
                    // on it.
                    yield return animRequest;

                    m_animInstance = animRequest.anim;
                }
                else
                {
                    GraphicResourceRequest animGraphicResourceRequest = animGraphicLoader.GetGraphicInstanceAsync(npcId, npcAnimationData.Value, m_animParent);

                    if (animGraphicResourceRequest == null)
                    {
                        LogIt.Error(this, "null animGraphicResourceRequest");
                        DispatchCloseEvent();
                        yield break;
                    }

                    yield return animGraphicResourceRequest;

                    m_animInstance = animGraphicResourceRequest.npcGraphicLoader;
                }

                // A null instance is logged, but the event, the analytics, the text and the close
                // still go ahead.
                if(m_animInstance == null)
                {
                    LogIt.Error(this, "error getting anim instance");
                }
                else
                {
                    // Grows from 0.25 to full size in half a second, with OutBack overshooting
                    // slightly before settling.
                    m_animInstance.transform.localScale = Vector3.one * 0.25f;
                    m_animInstance.transform.localPosition = Vector3.zero;
                    m_animInstance.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);

                    // Moves the instance and its children onto this popup's layer.
                    m_animInstance.transform.gameObject.SetLayerForChildren(this.gameObject.layer, false);
                }

                if (m_npcLoadedEvent == null)
                {
                    LogIt.Error(this, "NPC loaded but no one is listening");
                }
                else
                {
                    m_npcLoadedEvent(m_animInstance);
                }

                ///Send Analytics event
                Sony.Analytics.Funnel_event(FunnelEvents.MIVILIN_UNLOCK_OPEN);
                // Reports the unlock under the stored id and sends an in-app message request with
                // that id as "name".
                Sony.Analytics.MivilinUnlocked_Event(m_currentMivilinId);
                Sony.IAM.Request("iam.mivilinUnlocked", new Dictionary<string, string>() { { "name", m_currentMivilinId } });

                m_mivilinUnlockTextObject.SetActive(true);

                //wait to show the unlocked animation
                yield return new WaitForSeconds(2.0f);
            }
            else
            {
                LogIt.Error(this, "Mivilin data does not exist in the database for npcid:" + npcId);
            }

            DispatchCloseEvent();
            // The reference is dropped after the close is dispatched.
            m_animInstance = null;
        }

        protected override void OnBackButton()
        {
            // The back button routes to the unlock handler only when the popup is fully shown and
            // interactable. It does not check the button's interactable flag, so m_isUnlocking is
            // what prevents a second run.
            if (isOn && !isTransitioningIn && !isTransitioningOut && interactable)
            {
                HandleUnlockButtonClickEvent();
            }
        }

        private void DestroyCurrentAnim()
        {
            // Destroys the whole GameObject behind the controller and clears the reference, so
            // repeated calls do nothing.
            if (m_animInstance != null)
            {
                UnityEngine.Object.Destroy(m_animInstance.transform.gameObject);
                m_animInstance = null;
            }
        }

        #endregion Methods
    }
}
