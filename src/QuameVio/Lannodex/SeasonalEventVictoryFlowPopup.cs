/*
 * Shows how far a seasonal event's quest has progressed after a level. PopulateData must be called
 * before the intro so the popup knows the progress before the level and whether the quest was
 * already completed. When the intro starts, the meter and text show the old progress and the icons
 * are set. When the intro ends, the count tweens for half a second up to the event's current
 * progress. If the count reaches the target, the reward icon shakes and the popup then closes;
 * otherwise it closes after a short pause.
 */
using DG.Tweening;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SeasonalEventVictoryFlowPopup : ClosePopup
    {
        [SerializeField] private Image m_rewardIcon;
        [SerializeField] private Text m_progressText;
        [SerializeField] private Image m_objectiveIconImage;
        [SerializeField] private ImageFillMeter m_progressMeter;
        [SerializeField] private AudioClip m_meterFillingSFX;
        [SerializeField] private Image m_secondaryArtImage;

        private ActiveSeasonalEvent m_currentSeasonalEvent;
        private int m_qProgressBeforeLevel;
        private bool m_questAlreadyCompleted;

        public void PopulateData(ActiveSeasonalEvent currentSeasonalEvent, int questProgressBeforeLevel, bool seasonalQuestAlreadyCompleted)
        {
            m_currentSeasonalEvent = currentSeasonalEvent;

            // Clamped to the range 0 to amount so the starting fill stays between 0 and 1. For
            // example, 12 with an amount of 10 becomes 10.
            m_qProgressBeforeLevel = Mathf.Clamp(questProgressBeforeLevel, 0, ActiveSeasonalEvent.seasonalEventData.amount);

            m_questAlreadyCompleted = seasonalQuestAlreadyCompleted;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Cast to float before dividing so that 3 of 10 gives 0.3 instead of the integer
            // result 0.
            var progress = (float)m_qProgressBeforeLevel / ActiveSeasonalEvent.seasonalEventData.amount;

            m_progressText.text = m_qProgressBeforeLevel + "/" + ActiveSeasonalEvent.seasonalEventData.amount;
            m_progressMeter.SetInitialValue(progress);

            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.objectiveIcon))
                m_objectiveIconImage.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.objectiveIcon);

            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.rewardIcon))
                m_rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.rewardIcon);

            // This sprite arrives later through SpriteLoadedCallback and is ignored if it comes
            // back null.
            if (!string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId))
                ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, SpriteLoadedCallback);
        }

        void SpriteLoadedCallback(Sprite sprite)
        {
            if (sprite != null)
                m_secondaryArtImage.sprite = sprite;
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            UpdateData();
        }

        private void UpdateData()
        {
            // A local copy, so the tween can animate it without changing the stored starting
            // value.
            var progressFill = m_qProgressBeforeLevel;
            var progressTotal = ActiveSeasonalEvent.seasonalEventData.amount;
            var progress = Mathf.Clamp(m_currentSeasonalEvent.progress, 0, progressTotal);

            // The filling sound plays only when progress actually went up.
            if (progressFill < progress)
            {
                if (m_meterFillingSFX)
                    AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
            }

            // Tweens the integer count from the old progress to the new one, redrawing the meter
            // and text on each update. Going from 4 to 7 of 10 shows the text stepping 4/10, 5/10,
            // 6/10, 7/10 while the fill moves from 0.4 to 0.7.
            DOTween.To(() => { return progressFill; },
                   x =>
                   {
                       progressFill = x;
                   },
                      progress, 0.5f).OnUpdate(() =>
                     {
                         m_progressMeter.fillAmount = (float)progressFill / progressTotal;
                         m_progressText.text = string.Empty + progressFill + "/" + (progressTotal);
                     }).OnComplete(() =>
                     {
                         // The WIN analytics event is sent only if PopulateData said the quest was
                         // not already completed before this level.
                         var isQuestComplete = progressFill >= progressTotal;
                         if (isQuestComplete)
                         {
                             ((RectTransform)m_rewardIcon.transform).DOShakeRotation(1.0f, 90, 10, 90, false).OnComplete(HandleGiftAnimationComplete);
                             if (!m_questAlreadyCompleted)
                             {
                                 Sony.Analytics.LevelsChallenge_Event(QuestEffector.WIN, m_currentSeasonalEvent, string.Empty);
                             }
                         }
                         else
                         {
                             StartCoroutine(InitiateCloseSequence());
                         }
                     });
        }

        private void HandleGiftAnimationComplete() { StartCoroutine(InitiateCloseSequence()); }

        /// <summary>
        /// Waits 0.78 seconds so the final state stays visible, then closes through the base
        /// popup's close handler.
        /// </summary>
        private IEnumerator InitiateCloseSequence()
        {
            yield return new WaitForSeconds(0.78f);
            OnCloseClicked();

        }
    }
}
