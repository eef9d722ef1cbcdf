// An ink button of the level editor: left/right click picks it for the left/right ink slot; OnClick paints a cell.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor {

	/// <summary>
	/// Keeps the hover state of IPaintable and routes pointer clicks, while subclasses decide what
	/// OnClick paints.
	/// </summary>
	public abstract class BasePaintable : MonoBehaviour, IPaintable, IPointerClickHandler {

		public event Action<BasePaintable> LeftClickEvent;
		public event Action<BasePaintable> RightClickEvent;

		/// <summary>
		/// This is the key that LevelEditorIconDatabase.GetIcon looks up for this ink.
		/// </summary>
		[SerializeField]
		private string m_iconKey;

		[SerializeField]
		private bool m_clickOnly;

		public string iconKey {
			get {
				return m_iconKey;
			}
		}

		public bool clickOnly {
			get {
				return m_clickOnly;
			}
		}

		/// <summary>
		/// OnHoverEnter sets this and OnHoverExit clears it. An override that skips the base call
		/// leaves it unchanged.
		/// </summary>
		public bool isHovering {
			get;
			private set;
		}


		public abstract void OnClick (LevelEditor levelEditor, VectorHex gridPosition);


		public virtual void OnHoverEnter (LevelEditor levelEditor, VectorHex gridPosition) {
			isHovering = true;
		}


		public virtual void OnHoverStay (LevelEditor levelEditor, VectorHex gridPosition) {
		}


		public virtual void OnHoverExit (LevelEditor levelEditor) {
			isHovering = false;
		}


		/// <summary>
		/// Passes this paintable to listeners so one can pick it for the left slot. With no
		/// listener the click is ignored.
		/// </summary>
		protected virtual void OnLeftClick (PointerEventData eventData) {
			if (LeftClickEvent != null) {
				LeftClickEvent (this);
			}
		}


		protected virtual void OnRightClick (PointerEventData eventData) {
			if (RightClickEvent != null) {
				RightClickEvent (this);
			}
		}


		/// <summary>
		/// Only the left and right buttons are handled, so a middle click does nothing. Both
		/// handlers are virtual, so a subclass can change what a button does.
		/// </summary>
		public virtual void OnPointerClick (PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				OnLeftClick (eventData);
			} else if (eventData.button == PointerEventData.InputButton.Right) {
				OnRightClick (eventData);
			}
		}
	}
}
