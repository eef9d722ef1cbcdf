/*
 * Shows the icons of the level editor's two active paints in two image slots. Start subscribes to
 * the editor's two paint-change events and OnDestroy unsubscribes. Each handler looks up the
 * paint's icon in the editor's icon database and hides its slot when the paint is null or has no
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;


namespace QuameVio.BubbleShooter.LevelEditor {

	[SelectionBase]
	public class InkSlots : MonoBehaviour {

		public LevelEditor levelEditor;

		public Image slot1Image;
		public Image slot2Image;


		void Start () {
			levelEditor.ActivePaint1Changed += OnActivePaint1Changed;
			levelEditor.ActivePaint2Changed += OnActivePaint2Changed;
		}

		private void OnDestroy () {
			// The Unity object check skips unsubscribing when the editor has already been
			// destroyed.
			if (levelEditor) {
				levelEditor.ActivePaint1Changed -= OnActivePaint1Changed;
				levelEditor.ActivePaint2Changed -= OnActivePaint2Changed;
			}
		}

		/// <summary>
		/// The slot stays visible only for a non-null paint whose icon key finds an icon; otherwise
		/// its sprite is cleared and the image hidden.
		/// </summary>
		private void OnActivePaint1Changed (IPaintable paintable) {
			if (paintable == null) {
				slot1Image.sprite = null;
				slot1Image.gameObject.SetActive (false);
			} else {
				var icon = levelEditor.iconDatabase.GetIcon (paintable.iconKey);
				if (icon) {
					slot1Image.sprite = icon;
					slot1Image.gameObject.SetActive (true);
				} else {
					slot1Image.sprite = null;
					slot1Image.gameObject.SetActive (false);
				}
			}
		}

		private void OnActivePaint2Changed (IPaintable paintable) {
			if (paintable == null) {
				slot2Image.sprite = null;
				slot2Image.gameObject.SetActive (false);
			} else {
				var icon = levelEditor.iconDatabase.GetIcon (paintable.iconKey);
				if (icon) {
					slot2Image.sprite = icon;
					slot2Image.gameObject.SetActive (true);
				} else {
					slot2Image.sprite = null;
					slot2Image.gameObject.SetActive (false);
				}
			}
		}
	}
}
