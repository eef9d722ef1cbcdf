/*
 * Pop-up shown when a mission completes. Each time it is enabled, it fires the animator's Open
 * trigger and plays its sound effect. Init swaps in the bubble icon when both the image and the
 * sprite exist. A button click fires the Rest trigger and then ClickEvent. The click listener is
 * added in Start and removed in OnDestroy.
 */
namespace QuameVio.Lannodex
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class MissionCompleteHud : MonoBehaviour
	{
		private const string OPEN_TRIGGER = "Open";
		private const string REST_TRIGGER = "Rest";

		[SerializeField]
		private Button m_button;

		[SerializeField]
		private Animator m_missionCompleteAnimator;

		[SerializeField]
		private AudioClip m_sfxClip;

		[SerializeField]
		private Image m_bubbleIconImage;

		public event Action ClickEvent;

		private void OnEnable()
		{
			if(m_missionCompleteAnimator)
			{
				m_missionCompleteAnimator.SetTrigger(OPEN_TRIGGER);
			}

			if(m_sfxClip)
			{
				AudioManager.instance.PlaySoundEffect(m_sfxClip);
			}
		}

		private void Start()
		{
			m_button.onClick.AddListener(OnClick);
		}

		public void Init(Sprite _bubbleSprite)
		{
			if(m_bubbleIconImage && _bubbleSprite)
			{
				m_bubbleIconImage.sprite = _bubbleSprite;
			}
		}

		private void OnDestroy()
		{
			if(m_button)
			{
				m_button.onClick.RemoveListener(OnClick);
			}
		}

		private void OnClick()
		{
			if(m_missionCompleteAnimator)
			{
				m_missionCompleteAnimator.SetTrigger(REST_TRIGGER);
			}

			// Subscribers run after the Rest trigger is set, so they see the closing animation
			// already requested.
			if(ClickEvent != null)
			{
				ClickEvent();
			}
		}
	}
}
