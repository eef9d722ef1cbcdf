/*
 * Drives one objective's progress meter, its "progress / total" label, and its completion
 * animation and sounds. Setting total or progress redraws at once. UpdateProgress also plays a
 * looping fill sound on the first step and, on the last step, hooks handlers to the meter's
 * transition-done event. Those handlers stop the fill sound and, if the goal is reached, play a
 * completion sound, each removing itself after one run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class MissionBar : MonoBehaviour
	{
		[SerializeField]
		private ImageFillMeter m_imageFill;

		[SerializeField]
		private Image m_objectiveImage;

		[SerializeField]
		private Text m_progressText;

		[SerializeField]
		private GameObject m_completedObject;

		[SerializeField]
		private Animator m_missionBarAnimator;

		[SerializeField]
		private AudioClip m_sfxFilling;

		[SerializeField]
		private CanvasGroup m_missionBarCanvasGroup;

		/// <summary>
		/// Null until a fill sound has actually started, so stopping does nothing if playback
		/// failed.
		/// </summary>
		private int? m_sfxFillingId = null;

		[SerializeField]
		private AudioClip m_sfxFillCompleted;

		//total number of items goal(s)
		private int m_total;

		//how many items the player has gotten
		private int m_progress;

		public Animator missionBarAnimator
		{
			get
			{
				return m_missionBarAnimator;
			}
		}

		public CanvasGroup missionBarCanvasGroup
		{
			get
			{
				return m_missionBarCanvasGroup;
			}
		}

		public RectTransform iconTransform
		{
			get
			{
				return m_objectiveImage != null ? m_objectiveImage.rectTransform : null;
			}
		}

		public int total
		{
			get
			{
				return m_total;
			}
			set
			{
				m_total = value;
				UpdateMissionBar();
			}
		}

		public int progress
		{
			get
			{
				return m_progress;
			}
			set
			{
				m_progress = value;
				UpdateMissionBar();
			}
		}

		public void SetInitialValue(float proportion)
		{
			if (m_imageFill == null)
			{
				LogIt.Error("MissionBar", "SnapTo has a null m_imageFill");
			}

			if (m_imageFill != null)
			{
				m_imageFill.SetInitialValue(proportion);
			}

			// Runs even when the meter is missing, which would throw if m_completedObject is also
			// unassigned.
			m_completedObject.SetActive(proportion >= 1.0f);
		}

		// update the mission bar with a new total and amount
		public void UpdateProgress(int amount, bool first, bool last)
		{
			m_progress = amount;

			int fillSfxId;
			// The sound id is kept only when playback succeeds and only on the first update of a
			// sequence.
			if (first && m_sfxFilling != null && AudioManager.instance.PlaySoundEffect(m_sfxFilling, out fillSfxId))
			{
				m_sfxFillingId = fillSfxId;
			}

			UpdateMissionBar(last);
		}

		// update the mission bar
		private void UpdateMissionBar(bool last = false)
		{
			if (m_imageFill == null)
			{
				LogIt.Error("MissionBar", "UpdateMissionBar has a null m_imageFill");
			}
			else
			{
				// A total of at least 1 prevents division by zero, so a total of 0 shows an empty
				// meter.
				var fTotal = (float)Math.Max(1, m_total);

				// progress should be between 0.0...1.0
				var fProgress = Mathf.Clamp(m_progress, 0f, fTotal);
				var value = fProgress / fTotal;
				m_imageFill.fillAmount = value;
			}

			if (last && m_imageFill != null)
			{
				// Each handler removes itself when it runs, so it fires at most once per
				// subscription.
				m_imageFill.TransitionDoneEvent += StopFillingSfx;

				// if we just completed this objective
				if (m_progress >= m_total)
				{
					m_imageFill.TransitionDoneEvent += PlayCompleteSfx;
				}
			}

			// Compares raw values, so a total of 0 with progress 0 already counts as complete. The
			// flag is only ever set true here, never cleared.
			if (m_progress >= m_total)
			{
				missionBarAnimator.SetBool("Complete", true);
			}

			if (m_progressText == null)
			{
				LogIt.Error("MissionBar", "null m_progressText");
			}
			else
			{
				m_progressText.text = m_progress + " / " + m_total;
			}
		}

		private void StopFillingSfx(float ignore)
		{
			if (m_sfxFillingId != null)
			{
				AudioManager.instance.StopSoundEffect(m_sfxFillingId.Value);
			}
			m_imageFill.TransitionDoneEvent -= StopFillingSfx;
		}

		private void PlayCompleteSfx(float ignore)
		{
			if (m_sfxFillCompleted != null)
			{
				AudioManager.instance.PlaySoundEffect(m_sfxFillCompleted);
			}

			m_imageFill.TransitionDoneEvent -= PlayCompleteSfx;
		}

		public Sprite icon
		{
			set
			{
				if (m_objectiveImage != null)
				{
					m_objectiveImage.sprite = value;
				}
			}
			get
			{
				return m_objectiveImage != null ? m_objectiveImage.sprite : null;
			}
		}
	}
}
