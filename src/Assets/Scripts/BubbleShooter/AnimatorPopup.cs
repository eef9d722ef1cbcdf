// A popup whose intro and outro are played by its Animator (bool "IsOn").
using System;
using System.Collections;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class AnimatorPopup : MonoBehaviour, IPopup
	{
		private enum Transition
		{
			None = 0,
			In,
			Out
		}

		private const string IsOnParameter = "IsOn";

		[SerializeField]
		protected CanvasGroup canvasGroup;

		#region Events
		public event Action<IPopup> IntroStartEvent;
		public event Action<IPopup> IntroEndEvent;
		public event Action<IPopup> OutroStartEvent;
		public event Action<IPopup> OutroEndEvent;
		#endregion

		private Animator m_animator;
		protected Animator animator
		{
			get
			{
				if (m_animator == null)
				{
					m_animator = GetComponent<Animator>();
				}
				return m_animator;
			}
		}

		#region State
		private bool m_isOn = false;
		// Turning the popup on or off sets the animator's "IsOn" and plays the intro or the outro.
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				bool changed = m_isOn != value;
				if (changed)
				{
					MarkAnimatorState();
				}
				m_isOn = value;
				if (animator != null)
				{
					animator.SetBool(IsOnParameter, value);
				}
				if (changed && gameObject.activeInHierarchy)
				{
					if (m_transitionRoutine != null)
					{
						StopCoroutine(m_transitionRoutine);
					}
					m_transitionRoutine = StartCoroutine(PlayTransitions());
				}
			}
		}

		public bool isTransitioningIn { get; protected set; }

		public bool isTransitioningOut { get; protected set; }

		public bool gameObjectActive
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		private bool m_interactable = true;
		public virtual bool interactable
		{
			get { return m_interactable; }
			set
			{
				m_interactable = value;
				if (canvasGroup == null)
				{
					LogIt.Warn(this, "Null canvasGroup. The interactable property may have no effect.");
					return;
				}
				canvasGroup.interactable = m_interactable;
			}
		}

		// True from the end of the intro to the end of the outro.
		private bool m_isIn;
		// The transition this class started and waits for the animator to play.
		private Transition m_transition = Transition.None;
		private Coroutine m_transitionRoutine;
		private int m_animatorStateHash;
		private int m_animatorStateChanges;
		#endregion

		public virtual void ClearListeners()
		{
		}

		public void ResetPopup()
		{
			if (m_transitionRoutine != null)
			{
				StopCoroutine(m_transitionRoutine);
				m_transitionRoutine = null;
			}
			m_transition = Transition.None;
			m_isIn = false;
			isTransitioningIn = false;
			isTransitioningOut = false;
		}

		protected virtual void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				OnBackButton();
			}
		}

		protected virtual void OnBackButton()
		{
		}

		#region Transitions
		// Plays intros and outros until the popup shows what isOn asks for.
		private IEnumerator PlayTransitions()
		{
			yield return null;
			while (true)
			{
				if (m_transition == Transition.None)
				{
					if (isTransitioningIn || isTransitioningOut)
					{
						// A subclass plays this transition itself.
						break;
					}
					if (m_isOn == m_isIn)
					{
						break;
					}

					m_transition = m_isOn ? Transition.In : Transition.Out;
					if (m_transition == Transition.In)
					{
						DispatchIntroStartEvent();
					}
					else
					{
						DispatchOutroStartEvent();
					}
				}

				while (!AnimatorStatePlayed())
				{
					yield return null;
				}

				Transition finished = m_transition;
				m_transition = Transition.None;
				if (finished == Transition.In)
				{
					DispatchIntroEndEvent();
				}
				else
				{
					DispatchOutroEndEvent();
				}
			}
			m_transitionRoutine = null;
		}

		private void MarkAnimatorState()
		{
			m_animatorStateChanges = 0;
			if (animator != null)
			{
				m_animatorStateHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
			}
		}

		// The animation is over when the animator has left the state it was in when IsOn changed and the state it went
		// to has played once (or it has moved on again). Without a controller there is nothing to play.
		private bool AnimatorStatePlayed()
		{
			if (animator == null || animator.runtimeAnimatorController == null)
			{
				return true;
			}

			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (stateInfo.fullPathHash != m_animatorStateHash)
			{
				m_animatorStateHash = stateInfo.fullPathHash;
				m_animatorStateChanges++;
			}

			return m_animatorStateChanges >= 2 || (m_animatorStateChanges == 1 && stateInfo.normalizedTime >= 1f);
		}
		#endregion

		#region Dispatching
		public void DispatchIntroStartEvent()
		{
			OnIntroStart();
			if (IntroStartEvent != null)
			{
				IntroStartEvent(this);
			}
		}

		public void DispatchIntroEndEvent()
		{
			m_isIn = true;
			OnIntroEnd();
			if (IntroEndEvent != null)
			{
				IntroEndEvent(this);
			}
		}

		public void DispatchOutroStartEvent()
		{
			OnOutroStart();
			if (OutroStartEvent != null)
			{
				OutroStartEvent(this);
			}
		}

		public void DispatchOutroEndEvent()
		{
			m_isIn = false;
			OnOutroEnd();
			if (OutroEndEvent != null)
			{
				OutroEndEvent(this);
			}
		}
		#endregion

		#region Intro/Outro handlers
		protected virtual void OnIntroStart()
		{
			isOn = true;
			isTransitioningIn = true;

			if (canvasGroup)
			{
				// No interaction while the popup animates in.
				canvasGroup.interactable = false;
			}
		}

		protected virtual void OnIntroEnd()
		{
			if (isTransitioningOut)
			{
				LogIt.Error(this, "Unexpected intro ending while outro is already running");
			}

			isTransitioningIn = false;

			if (canvasGroup)
			{
				canvasGroup.interactable = m_interactable;
			}
		}

		protected virtual void OnOutroStart()
		{
			if (isTransitioningIn)
			{
				LogIt.Error(this, "Unexpected outro starting while intro is still running");
			}

			isOn = false;
			isTransitioningOut = true;

			if (canvasGroup)
			{
				canvasGroup.interactable = false;
			}
		}

		protected virtual void OnOutroEnd()
		{
			isTransitioningOut = false;
		}
		#endregion

		GameObject IPopup.gameObject { get { return base.gameObject; } }
	}
}
