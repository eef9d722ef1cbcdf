/*
 * Abstract base for popups that show and hide by tweening movementTarget with DOTween. Setting
 * isOn starts TweenIn or TweenOut, and each of these first finishes any running transition through
 * EndTweens. It then moves the state machine, dispatches the start event and launches four tweens,
 * whose position tween completes the transition. Each Dispatch method runs a virtual handler that
 * updates the transition flags and canvas interactivity, then raises the public event. Hiding
 * disables the enabled Graphic and Renderer components under the object and remembers them, so
 * Show turns back on exactly those.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.Popups;

namespace QuameVio.BubbleShooter {
	public abstract class TweenerPopup : MonoBehaviour, IPopup {
		protected enum TransitionState {
			Unknown = 0,
			TransitioningIn,
			TransitioningOut,
			IdleIn,
			IdleOut
		}

		[SerializeField]
		protected CanvasGroup canvasGroup;
		[SerializeField]
		protected float popupSpeed = 1f;
		public Transform movementTarget;
		protected Vector2 TransitionOutWorldPositionTarget;

		#region Events
		public event System.Action<IPopup> IntroStartEvent;
		public event System.Action<IPopup> IntroEndEvent;
		public event System.Action<IPopup> OutroStartEvent;
		public event System.Action<IPopup> OutroEndEvent;
		#endregion

		#region State
		private bool m_isTransitioningIn = false;
		public bool isTransitioningIn {
			get { return m_isTransitioningIn; }
			protected set {
				if (m_isTransitioningIn != value) {
					m_isTransitioningIn = value;
				}
			}
		}

		private bool m_isTransitioningOut = false;
		public bool isTransitioningOut {
			get { return m_isTransitioningOut; }
			protected set {
				if (m_isTransitioningOut != value) {
					m_isTransitioningOut = value;
				}
			}
		}

		public bool gameObjectActive {
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		private bool m_isOn = false;
		/// <summary>
		/// Turning on calls Show before TweenIn so the popup is visible while it animates.
		/// OnIntroStart and OnOutroStart set isOn again from inside the tween methods. By then the
		/// state is already TransitioningIn or TransitioningOut, so that re-entry starts no second
		/// tween.
		/// </summary>
		public virtual bool isOn {
			get {
				return m_isOn;
			}
			set {
				m_isOn = value;

				if (m_isOn) {
					// Activate graphics
					Show();
				}

				if (m_isOn) {
					if (_mState != TransitionState.IdleIn && _mState != TransitionState.TransitioningIn)
						TweenIn();
				}
				else {
					if (_mState != TransitionState.IdleOut && _mState != TransitionState.TransitioningOut)
						TweenOut();
				}
			}
		}

		/// <summary>
		/// Lazily creates the tween list and moves Unknown to IdleOut; EndTweens calls it, so isOn
		/// can be set before Start runs.
		/// </summary>
		private void Init() {
			if (_mTweens == null) {
				_mTweens = new List<Tweener>();
				if (State == TransitionState.Unknown) {
					State = TransitionState.IdleOut;
				}
				else {
					LogIt.Error(this, "Initializing when _mTransitionState was " + State);
				}
			}
		}

		/// <summary>
		/// A running transition is finished first, so turning off mid-intro fires IntroEnd before
		/// OutroStart.
		/// </summary>
		protected virtual void TweenOut() {
			EndTweens();
			State = TransitionState.TransitioningOut;
			DispatchOutroStartEvent();
			// Four tweens run together. The scale shrinks over popupSpeed, and the rise and fall
			// each take half of it and cancel out into a hop of 3 units. The position tween moves
			// by the offset to the attach point measured now, and its completion ends the outro.
			// With popupSpeed 1 the hop peaks at 0.5 seconds.
			Tweener scaleTween = movementTarget.DOScale(new Vector3(0.00001f, 0.00001f, 0.00001f), popupSpeed).SetAutoKill(true);
			Tweener bounceyRisingTween = movementTarget.DOBlendableMoveBy((Vector3.up) * 3f, popupSpeed / 2).SetEase(Ease.OutCirc).SetAutoKill(true);
			Tweener bounceyFallingTween = movementTarget.DOBlendableMoveBy((-Vector3.up) * 3f, popupSpeed / 2).SetEase(Ease.InCirc).SetDelay(popupSpeed / 2).SetAutoKill(true);
			Vector3 displacement = NewPopupService.Instance.attachPoint.position - movementTarget.position;
			Tweener positionTween = movementTarget.DOBlendableMoveBy(displacement, popupSpeed)
				.OnComplete(HandleTweenOutCompleted)
				.SetAutoKill(true);
			_mTweens.Add(scaleTween);
			_mTweens.Add(bounceyRisingTween);
			_mTweens.Add(bounceyFallingTween);
			_mTweens.Add(positionTween);
		}

		protected void HandleTweenOutCompleted() {
			_mTweens.Clear();
			State = TransitionState.IdleOut;
			DispatchOutroEndEvent();
		}

		private void TweenIn() {
			EndTweens();
			// Snaps to this transform's position at near-zero scale, so the intro always grows
			// from here toward the attach point.
			movementTarget.position = transform.position;
			movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
			State = TransitionState.TransitioningIn;
			DispatchIntroStartEvent();
			Tweener scaleTween = movementTarget.DOScale(Vector3.one, popupSpeed).SetAutoKill(true);
			Tweener bounceyRisingTween = movementTarget.DOBlendableMoveBy((Vector3.up) * 3f, popupSpeed / 2).SetEase(Ease.OutCirc).SetAutoKill(true);
			Tweener bounceyFallingTween = movementTarget.DOBlendableMoveBy((-Vector3.up) * 3f, popupSpeed / 2).SetEase(Ease.InCirc).SetDelay(popupSpeed / 2).SetAutoKill(true);
			Vector3 displacement = NewPopupService.Instance.attachPoint.position - movementTarget.position;
			Tweener positionTween = movementTarget.DOBlendableMoveBy(displacement, popupSpeed)
				.OnComplete(HandleTweenInCompleted)
				.SetAutoKill(true);
			_mTweens.Add(scaleTween);
			_mTweens.Add(bounceyRisingTween);
			_mTweens.Add(bounceyFallingTween);
			_mTweens.Add(positionTween);
		}

		/// <summary>
		/// Brings any running transition to its end state at once. Kill(false) skips OnComplete, so
		/// the matching completion handler is called by hand to set the idle state and fire the end
		/// event; idle states have nothing to kill.
		/// </summary>
		protected void EndTweens() {
			Init();

			switch (State) {
				case TransitionState.Unknown:
					LogIt.Error(this, "EndTweens encounted Unknown");
					break;
				case TransitionState.IdleIn:
				case TransitionState.IdleOut:
					if (_mTweens != null && _mTweens.Count > 0) {
						LogIt.Error(this, "Idle but _mTweens has count " + _mTweens.Count);
					}
					break;
				case TransitionState.TransitioningOut:
					for (int i = 0; i < _mTweens.Count; i++) {
						_mTweens[i].Kill(false);
					}
					_mTweens.Clear();
					HandleTweenOutCompleted();
					break;
				case TransitionState.TransitioningIn:
					for (int i = 0; i < _mTweens.Count; i++) {
						_mTweens[i].Kill(false);
					}
					_mTweens.Clear();
					HandleTweenInCompleted();
					break;
			}
		}

		private void HandleTweenInCompleted() {
			_mTweens.Clear();
			State = TransitionState.IdleIn;
			DispatchIntroEndEvent();
		}

		protected List<Tweener> _mTweens;

		protected TransitionState _mState = TransitionState.Unknown;
		protected TransitionState State {
			get { return _mState; }
			set {
				if (_mState != value) {
					_mState = value;
				}
			}
		}
		#endregion

		private bool m_interactable = true;

		public virtual void ClearListeners() {
		}

		/// <summary>
		/// Hides the graphics and clears both transition flags but leaves State unchanged.
		/// </summary>
		public void ResetPopup() {
			Hide();
			isTransitioningIn = false;
			isTransitioningOut = false;
		}

		/// <summary>
		/// The value is stored even without a canvasGroup. OnIntroEnd reapplies it after each
		/// intro, while transitions force the group non-interactive.
		/// </summary>
		public virtual bool interactable {
			get { return m_interactable; }
			set {
				if (m_interactable != value) {
					m_interactable = value;
				}
				if (canvasGroup == null) {
					LogIt.Warn(this, "Null canvasGroup. The interactable property may have no effect.");
					return;
				}
				canvasGroup.interactable = m_interactable;
			}
		}

		#region Unity events
		private IEnumerator Start() {
			// Wait a frame. If we're not on yet, turn off renderers.
			// Some popups may need a frame to unroll their canvas
			// hierarchies, so this is a way for those to get a frame
			// in the background to do whatever they need to before
			// taking their 'off' position.
			Init();
			yield return null;
			if (!isOn) {
				Hide();
			}
		}
		#endregion

		#region Dispatching
		/// <summary>
		/// Each dispatcher runs its virtual handler before the public event, so subscribers already
		/// see the updated flags.
		/// </summary>
		public void DispatchIntroStartEvent() {
			OnIntroStart();
			if (IntroStartEvent != null) {
				IntroStartEvent(this);
			}
		}

		public void DispatchIntroEndEvent() {
			OnIntroEnd();
			if (IntroEndEvent != null) {
				IntroEndEvent(this);
			}
		}

		public void DispatchOutroStartEvent() {
			OnOutroStart();
			if (OutroStartEvent != null) {
				OutroStartEvent(this);
			}
		}

		public void DispatchOutroEndEvent() {
			OnOutroEnd();
			if (OutroEndEvent != null) {
				OutroEndEvent(this);
			}
		}
		#endregion

		#region Intro/Outro handlers
		protected virtual void OnIntroStart() {
			isOn = true;
			isTransitioningIn = true;

			if (canvasGroup) {
				// Just in case we don't give users the ability to interact during transition
				canvasGroup.interactable = false;
			}
		}
		protected virtual void OnIntroEnd() {
			if (isTransitioningOut) {
				LogIt.Error(this, "Unexpected intro ending while outro is already running");
			}

			isTransitioningIn = false;

			if (canvasGroup) {
				canvasGroup.interactable = m_interactable;
			}
		}
		protected virtual void OnOutroStart() {
			if (isTransitioningIn) {
				LogIt.Error(this, "Unexpected outro starting while intro is still running");
			}

			isOn = false;
			isTransitioningOut = true;

			if (canvasGroup) {
				canvasGroup.interactable = false;
			}
		}
		/// <summary>
		/// Graphics are hidden only once the outro has finished, so they stay visible throughout
		/// the shrinking animation.
		/// </summary>
		protected virtual void OnOutroEnd() {
			isTransitioningOut = false;
			Hide();
		}
		#endregion

		#region Graphic (re)activation
		Graphic[] graphics;
		Renderer[] renderers;
		List<Graphic> m_hiddenGraphics;
		private List<Graphic> hiddenGraphics {
			get {
				if (m_hiddenGraphics == null) {
					m_hiddenGraphics = new List<Graphic>();
				}
				return m_hiddenGraphics;
			}
		}
		List<Renderer> m_hiddenRenderers;
		private List<Renderer> hiddenRenderers {
			get {
				if (m_hiddenRenderers == null) {
					m_hiddenRenderers = new List<Renderer>();
				}
				return m_hiddenRenderers;
			}
		}
		bool hidden = false;
		/// <summary>
		/// The component arrays are cached on first use and include inactive children, so children
		/// added later are not covered. Only components that are currently enabled are recorded, so
		/// Show leaves deliberately disabled ones off, and a repeated call records nothing new.
		/// </summary>
		private void Hide() {
			if (hidden) {
				return;
			}

			if (graphics == null) {
				graphics = this.GetComponentsInChildren<Graphic>(true);
			}

			foreach (var c in graphics) {
				// This check catches components destroyed since they were cached.
				if (!c) {
					continue;
				}

				if (c.enabled) {
					hiddenGraphics.Add(c);
					c.enabled = false;
				}
			}

			if (renderers == null) {
				renderers = this.GetComponentsInChildren<Renderer>(true);
			}

			foreach (var r in renderers) {
				if (!r) {
					continue;
				}

				if (r.enabled) {
					hiddenRenderers.Add(r);
					r.enabled = false;
				}
			}

		}
		private void Show() {
			// Renable graphics
			foreach (var g in hiddenGraphics) {
				if (g) {
					g.enabled = true;
				}
			}

			foreach (var r in hiddenRenderers) {
				if (r) {
					r.enabled = true;
				}
			}

			hiddenGraphics.Clear();
			hiddenRenderers.Clear();

			// Update graphics
			var toggles = GetComponentsInChildren<Toggle>(true);
			// Sets each Toggle graphic's alpha straight to 1 or 0 to match its isOn.
			foreach (var t in toggles) {
				t.graphic.canvasRenderer.SetAlpha(t.isOn ? 1f : 0f);
			}
		}
		#endregion

		/// <summary>
		/// Releasing Escape calls OnBackButton, which does nothing unless a subclass overrides it.
		/// </summary>
		protected virtual void Update() {
			if (Input.GetKeyUp(KeyCode.Escape)) {
				OnBackButton();
			}
		}

		protected virtual void OnBackButton() {
		}

		/// <summary>
		/// Explicit IPopup implementation that exposes the component's own GameObject.
		/// </summary>
		GameObject IPopup.gameObject { get { return base.gameObject; } }

		public override string ToString() {
			return GetType() + ": " + name;
		}
	}
}
