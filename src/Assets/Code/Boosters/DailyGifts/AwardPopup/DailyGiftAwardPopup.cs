/*
 * Shows one daily-gift reward in an animated popup and lets the player open it and then confirm
 * it. A caller first passes the box type and reward to UpdatePopupData. When the intro animation
 * ends, OnIntroEnd picks the box animation, fills in the gift icon or starts loading an NPC
 * animation, and shows the open button. The open button plays the opening animation and swaps in
 * the confirm button. The confirm handler either hands a loaded NPC animation to UnlockNPCEvent or
 * raises the close event. OnOutroEnd resets the animator and gift image so the popup can be shown
 * again.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using System.Collections;
using QuameVio.Frameworks.Localization;
using UnityEngine.UI;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class DailyGiftAwardPopup : AnimatorPopup
    {
        /// <summary>
        /// Set when the NPC animation load begins and passed to UnlockNPCEvent on confirm. It is
        /// never cleared, but it is only read while an animation instance is held.
        /// </summary>
        string unlockedNpcId = string.Empty;

        /// <summary>
        /// The add accessor logs an error when a listener is already attached but still adds the
        /// new one, so several listeners end up subscribed and each is invoked; CancelEvent and
        /// OpenEvent follow the same pattern.
        /// </summary>
        public event System.Action CloseEvent
        {
            add
            {
                if (m_closeEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to PurchaseFailed");
                }
                m_closeEvent += value;
            }
            remove
            {
                m_closeEvent -= value;
            }
        }

        /// <summary>
        /// Backing delegate invoked directly by the confirm handler and set to null by
        /// ClearListeners.
        /// </summary>
        event System.Action m_closeEvent;

        public event System.Action CancelEvent
        {
            add
            {
                if (m_cancelEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to PurchaseFailed");
                }
                m_cancelEvent += value;
            }
            remove
            {
                m_cancelEvent -= value;
            }
        }

        event System.Action m_cancelEvent;

        public event System.Action OpenEvent
        {
            add
            {
                if (m_openEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to PurchaseFailed");
                }
                m_openEvent += value;
            }
            remove
            {
                m_openEvent -= value;
            }
        }

        event System.Action m_openEvent;

        /// <summary>
        /// Raised instead of the close event when an NPC animation is held at confirm. Unlike the
        /// three events above it has no duplicate-listener check, and ClearListeners leaves it
        /// untouched.
        /// </summary>
        public event System.Action<string, CollectNpcAnimController> UnlockNPCEvent;

        /// <summary>
        /// Logs a warning if any open, cancel or close listener remains, then drops all three
        /// before the base class clears its own listeners.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_openEvent != null || m_cancelEvent != null || m_closeEvent != null)
            {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }
            m_closeEvent = null;
            m_openEvent = null;
            m_cancelEvent = null;

            base.ClearListeners();
        }

        //////////////////////////////////////////////////////////
        // Serialized Fields
        //////////////////////////////////////////////////////////
        [SerializeField]
        private Animator m_rewardAnimator;
        [SerializeField]
        private Button m_confirmButton;
        [SerializeField]
        private Button m_openButton;
        [SerializeField]
        private Image m_giftImage;
        [SerializeField]
        private AudioClip m_sfxGiftOpen;
        [SerializeField]
        private Text m_boosterQuantityText;
        [SerializeField]
        private IconDatabase m_iconDatabase;
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        /// <summary>
        /// Position in the 1..7 cycle, used only to build the analytics event name in
        /// UpdatePopupData.
        /// </summary>
        private int giftStreak;
        /// <summary>
        /// Created in Start; InstantiateAnimRoutine logs an error and stops while this is still
        /// null.
        /// </summary>
        private CollectionNpcAnimationLoader animLoader;
        /// <summary>
        /// The NPC animation currently shown under the gift image. DestroyCurrentAnim destroys it
        /// on the next intro, but the confirm handler nulls it after passing it to UnlockNPCEvent,
        /// so from then on this popup no longer destroys that instance.
        /// </summary>
        private CollectNpcAnimController m_animInstance;


        /// <summary>
        /// World-space position of the gift image.
        /// </summary>
        public Vector3 GiftPosition
        {
            get { return m_giftImage.transform.position; }
        }

        //////////////////////////////////////////////////////////
        // LOADING
        //////////////////////////////////////////////////////////

        private void Start()
        {
            animLoader = new CollectionNpcAnimationLoader(this);
        }

        private PrizeBoxType m_boxType;
        private RewardData m_boosterGift;

        /// <summary>
        /// Stores the box type and reward that OnIntroEnd and ShowGift read later, so it is called
        /// before the intro finishes.
        /// </summary>
        public void UpdatePopupData(PrizeBoxType boxType, RewardData rewardData, int? dailyGiftDay)
        {
            m_boxType = boxType;
            m_boosterGift = rewardData;
            if (dailyGiftDay != null)
            {
                // Maps a zero-based day count onto the 1..7 cycle: day 0 gives 1, day 6 gives 7
                // and day 9 gives 3. A null day skips the analytics event and keeps the previous
                // streak value.
                giftStreak = ((int)dailyGiftDay % 7) + 1;
                Sony.Analytics.Basic_Event("dailyGiftAwarded_day" + giftStreak);
            }
        }

        //////////////////////////////////////////////////////////
        // Animation
        //////////////////////////////////////////////////////////

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            // Removes an NPC animation left over from an earlier showing that was not handed off
            // on confirm, so it does not stay under the gift image beside a new one.
            DestroyCurrentAnim();

            // Bronze maps to 1 and Silver to 2; every other box type falls through to 3.
            if (m_boxType == PrizeBoxType.Bronze)
            {
                m_rewardAnimator.SetInteger("Gift", 1);
            }
            else if (m_boxType == PrizeBoxType.Silver)
            {
                m_rewardAnimator.SetInteger("Gift", 2);                
            }
            else
            {
                m_rewardAnimator.SetInteger("Gift", 3);
            }

            // Reset plus Open=false returns the box to its closed state before the player can
            // press open.
            m_rewardAnimator.SetTrigger("Reset");
            m_rewardAnimator.SetBool("Open", false);

            //Update Gift and SubGift image
            ShowGift();

            // Only the open button is active until it is pressed; the confirm button appears
            // afterwards.
            ShowOpenbutton();
        }

        protected override void OnOutroEnd()
        {
            base.OnOutroEnd();

            // Gift 0 with a Reset clears the box choice, and re-enabling the image undoes ShowGift
            // hiding it for NPC rewards.
            m_rewardAnimator.SetInteger("Gift", 0);
            m_rewardAnimator.SetTrigger("Reset");
            m_giftImage.enabled = true;
        }

        //////////////////////////////////////////////////////////
        /// Private
        //////////////////////////////////////////////////////////

        private void ShowGift()
        {
            const string hoursKey = "HoursAbbreviation";

            // Only the first entry of the reward's boosters list is shown, so the list needs at
            // least one entry.
            if (m_boosterGift.boosters[0].booster == BoosterType.NPCUnlock)
            {
                // The image is hidden, but its transform still becomes the parent of the loaded
                // NPC animation.
                m_giftImage.enabled = false;
                //NPC instantiate
                 m_boosterQuantityText.text = string.Empty;
                StartCoroutine(InstantiateAnimRoutine(m_boosterGift.boosters[0].NPCID));

            }
            else
            {
                string boosterName = m_boosterGift.boosters[0].booster.ToString();
                m_giftImage.sprite = m_iconDatabase.GetIcon(boosterName);
                string quantity;
                // The count is shown only above one: a quantity of 3 shows "3", and a quantity of
                // 1 shows nothing.
                quantity = m_boosterGift.boosters[0].quantity > 1 ? m_boosterGift.boosters[0].quantity.ToString() : string.Empty;
                // Matched case-insensitively on the booster name. This case always shows the
                // count, even 1, as "+" plus the number plus the localized hours abbreviation; for
                // example, quantity 2 gives "+2" followed by that abbreviation.
                if (boosterName.ToLower().Contains("unlimitedhearts"))
                {
                    quantity = "+" + m_boosterGift.boosters[0].quantity + Localization.GetText(hoursKey);
                }
                m_boosterQuantityText.text = quantity;
            }
            
        }

        //////////////////////////////////////////////////////////
        /// UI Handlers
        //////////////////////////////////////////////////////////

        private void OnEnable()
        {
            // Added here and removed in OnDisable, so each enable cycle leaves one handler per
            // button.
            m_confirmButton.onClick.AddListener(HandleConfirmButtonClicked);
            m_openButton.onClick.AddListener(HandleOpenButtonClicked);
        }

        private void HandleConfirmButtonClicked()
        {
            // When an NPC animation is held, this branch runs and the close event is not raised.
            // The listener receives the id and the animation, and this popup drops its reference
            // so it will not destroy it.
            if (m_animInstance)
            {
                if (UnlockNPCEvent != null)
                {
                    UnlockNPCEvent(unlockedNpcId, m_animInstance);
                }

                m_animInstance = null;
            }
            else if (m_closeEvent != null)
            {
                m_closeEvent();
            }
            else
            {
                LogIt.Error(this, "Closing but no one noticed");
            }


        }

        private void OnDisable()
        {
            m_confirmButton.onClick.RemoveListener(HandleConfirmButtonClicked);
            m_openButton.onClick.RemoveListener(HandleOpenButtonClicked);
        }

        private void HandleOpenButtonClicked()
        {
            // The open event is raised before the sound and animation; a missing listener is only
            // logged and the box still opens.
            if (m_openEvent != null)
            {
                m_openEvent();
            }
            else
            {
                LogIt.Error(this, "Opening but no one listened");
            }

            AudioManager.instance.PlaySoundEffect(m_sfxGiftOpen);
            // Starts the opening animation that OnIntroEnd reset to closed.
            m_rewardAnimator.SetBool("Open", true);
            ShowOkayButton();

            Sony.Analytics.Basic_Event("dailyGiftAccepted");

        }

        private void ShowOpenbutton()
        {
            m_openButton.gameObject.SetActive(true);
            m_confirmButton.gameObject.SetActive(false);
        }

        private void ShowOkayButton()
        {
            m_openButton.gameObject.SetActive(false);
            m_confirmButton.gameObject.SetActive(true);
        }

        private void DestroyCurrentAnim()
        {
            if (m_animInstance != null)
            {
                Destroy(m_animInstance.gameObject);
                m_animInstance = null;
            }
        }

        IEnumerator InstantiateAnimRoutine(string npcId)
        {
            // Every early exit below happens before m_animInstance is set. In that case confirm
            // falls back to the close event, and no unlock analytics or in-app message is sent.
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "Cannot InstantiateAnimRoutine a null or empty npcId");
                yield break;
            }

            if (animLoader == null)
            {
                LogIt.Error(this, "Cannot InstantiateAnimRoutine with a null animLoader");
                yield break;
            }

            LogIt.Log("Trying to drop animation : " + npcId);

            // Recorded before loading so the confirm handler can pass this id along with the
            // animation.
            unlockedNpcId = npcId;

            if (m_giftImage == null)
            {
                LogIt.Error(this, "m_giftImage is not assigned");
            }

            // With no gift image, the animation is loaded without a parent.
            Transform parent = m_giftImage != null ? m_giftImage.transform : null;

            var npcAnimationData = m_mivilinDatabase.GetAnimData(npcId);
            if (!npcAnimationData.HasValue)
            {
                LogIt.Error(this, "null npcAnimationData");
                yield break;
            }

            var animRequest = animLoader.GetAnimInstanceAsync(npcId, npcAnimationData.Value, parent);
            if (animRequest == null)
            {
                LogIt.Error("MivilinUnlockPopup", "null animRequest");
                yield break;
            }

            // Waits for the asynchronous load. If the player confirms before it finishes, confirm
            // sees no animation and raises the close event instead.
            yield return animRequest;

            m_animInstance = animRequest.anim;


            if (m_animInstance == null || m_animInstance.gameObject == null || m_animInstance.transform == null)
            {
                LogIt.Error(this, "error getting anim instance");
            }
            else
            {
                // The instance starts at a quarter scale and is then tweened to 20 over half a
                // second with an overshooting ease. "ProjectorDecor" is placed 40 units below the
                // parent's origin and every other NPC 110 units below.
                m_animInstance.transform.localScale = Vector3.one * 0.25f;
                if (npcId == "ProjectorDecor")
                {
                    m_animInstance.transform.localPosition = new Vector3(0, -40, 0);
                }
                else
                {
                    m_animInstance.transform.localPosition = new Vector3(0, -110, 0);
                }

                m_animInstance.transform.DOScale(20, 0.5f).SetEase(Ease.OutBack);

                // Puts the instance on the popup's layer, and puts it and its first child sprite
                // renderer on the "Foreground" sorting layer.
                m_animInstance.gameObject.SetLayerForChildren(this.gameObject.layer);
                m_animInstance.SetSortingLayer("Foreground");
                var childRenderer = m_animInstance.GetComponentInChildren<SpriteRenderer>();
                if (childRenderer == null)
                {
                    LogIt.Error(this, "null childRenderer");
                }
                else
                {
                    childRenderer.sortingLayerName = "Foreground";
                }
            }
            //End of animation stuff.

            Sony.Analytics.MivilinUnlocked_Event(npcId);

            // Sony In-App Messageing
            const string eventIAM = "iam.mivilinUnlocked";
            // Sends the in-app message request with the NPC id under "name". Like the analytics
            // call above, it runs even when the instance check just failed, but not after an early
            // exit.
            Sony.IAM.Request(eventIAM, new System.Collections.Generic.Dictionary<string, string>() {
                { "name", npcId }
            });

        }

    }
}
