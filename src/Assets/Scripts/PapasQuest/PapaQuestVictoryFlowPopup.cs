/*
 * Shows a popup after a level that animates quest progress from its pre-level count to the quest's
 * current count, then closes itself. PopulateData must run before the intro starts, because both
 * stages read the values it stores. At intro start the meter, text and icons show the old count.
 * At intro end the count tweens up, and a win event is reported if it reaches the target.
 */
using QuameVio.BubbleShooter;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace QuameVio.Lannodex {
	public class PapaQuestVictoryFlowPopup : ClosePopup {
		[SerializeField]
		private Image rewardIcon;
		[SerializeField]
		private Text m_progressText;
		[SerializeField]
		private Image m_objectiveIcon;
		[SerializeField]
        private ImageFillMeter m_progressMeter;
		[SerializeField]
		private AudioClip m_meterFillingSFX;

        private ActivePapaQuest m_currentQuest;
        private int m_qProgressBeforeLevel;

		/// <summary>
		/// Stores the quest and its progress count from before the level.
		/// </summary>
		public void PopulateData(ActivePapaQuest quest, int questProgressBeforeLevel) {
            m_currentQuest = quest;
            m_qProgressBeforeLevel = questProgressBeforeLevel;
		}

		protected override void OnIntroStart() {
			base.OnIntroStart();
            // For example, 3 of 10 before the level gives an initial fill of 0.3 and text "3/10".
            float newProgressAmount = (float)m_qProgressBeforeLevel / (float)ActivePapaQuest.quest.amount;
			m_progressText.text = m_qProgressBeforeLevel + "/" + ActivePapaQuest.quest.amount;
			m_progressMeter.SetInitialValue(newProgressAmount);

			// Each icon is replaced only when its name is non-empty, otherwise the existing sprite
			// stays.
			if (!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
			{
				m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActivePapaQuest.quest.questIcon);
			}
			if (!string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
			{
				rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActivePapaQuest.quest.rewardIcon);
			}
		}

		protected override void OnIntroEnd() {
			base.OnIntroEnd();
			UpdateData();
		}

		private void UpdateData() {
            int progressFill = m_qProgressBeforeLevel;
			int progressAfter = m_currentQuest.progress;
			int progressTotal = ActivePapaQuest.quest.amount;

            // The filling sound plays only when progress rose and a clip is assigned.
            if (progressFill < progressAfter && m_meterFillingSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
			}

            // Tweens the int count over 0.5 seconds and pushes each step to the meter and text, so
            // 3 to 5 of 10 shows "4/10" on the way.
            DOTween.To(()=> progressFill, x=> progressFill = x, progressAfter, 0.5f)
                    .OnUpdate(()=> {
                        m_progressMeter.fillAmount = progressFill / (float)progressTotal;
                        m_progressText.text = string.Empty + progressFill + "/" + progressTotal;
                    })
                    .OnComplete(()=> {
						// Reports a win only when the final count reaches or passes the quest
						// amount.
						bool isCompleteUpdate = progressFill >= progressTotal;
						if (isCompleteUpdate)
						{
							Sony.Analytics.Quest_Event (QuestEffector.WIN, m_currentQuest, string.Empty);
						}

                        StartCoroutine(InitiateCloseSequence()); 
                    });
		}

		private IEnumerator InitiateCloseSequence() {
			yield return new WaitForSeconds(0.78f);

			OnCloseClicked();
		}
	}
}
