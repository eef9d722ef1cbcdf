/*
 * Draws a grid of circle objects, one for each valid hex cell of the board, as children of this
 * object, and keeps the grid in step with the board. Init must run first, because it subscribes to
 * the board's size changes and creates the list that Redraw and Clear work on. Toggling isVisible
 * rebuilds or destroys the circles, and LateUpdate keeps this object on the board's bubble
 * container.
 */
using UnityEngine;
using System.Collections.Generic;


namespace QuameVio.BubbleShooter.LevelEditor {
	public class BoardGridDrawer : MonoBehaviour {

		public IBoard board {
			get;
			set;
		}

		public GameObject circle1Prefab;
		public GameObject circle2Prefab;

		private List<GameObject> circles;

		private bool m_isVisible = false;
		/// <summary>
		/// Only a real change acts: switching on rebuilds the circles, switching off destroys them,
		/// and setting the same value again does nothing.
		/// </summary>
		public bool isVisible {
			get {
				return m_isVisible;
			}
			set {
				var oldValue = m_isVisible;
				m_isVisible = value;
				if (oldValue != m_isVisible) {
					if (m_isVisible) {
						Redraw ();
					} else {
						Clear ();
					}
				}
			}
		}



		private void OnDestroy () {
			if (board != null) {
				board.BoardSizeChanged -= OnBoardSizeChanged;
			}
		}


		public void Init () {
			board.BoardSizeChanged += OnBoardSizeChanged;
			circles = new List<GameObject> ();
			isVisible = true;
			// When isVisible was false, the setter above has already drawn the grid, so this call
			// clears it and draws it once more.
			Redraw ();
		}


		private void LateUpdate () {
			transform.position = board.bubbleContainer.transform.position;
		}


		public void Redraw () {
			if (!isVisible) {
				return;
			}
			Clear ();
			for (int col = 0; col < board.colCount; col++) {
				for (int row = 0; row < board.rowCount; row++) {
					var gridPosition = VectorHex.FromColumnRowCoordinates (col, row);
					if (!board.IsValidGridPosition (gridPosition)) {
						continue;
					}
					GameObject circle;
					// Rows alternate prefabs: rows 0 and 2 get circle1Prefab, row 1 gets
					// circle2Prefab.
					if (row % 2 == 0) {
						circle = Instantiate (circle1Prefab) as GameObject;
					} else {
						circle = Instantiate (circle2Prefab) as GameObject;
					}
					var circleLocalPosition = board.GetLocalPosition (gridPosition);
					circle.transform.parent = transform;
					// The board gives positions relative to its bubble container, so the
					// container's world position is added to place each circle in world space.
					circle.transform.position = circleLocalPosition + (Vector2)board.bubbleContainer.transform.position;
					circles.Add (circle);
				}
			}

		}


		public void Clear () {
			foreach (var circle in circles) {
				Destroy (circle);
			}
			circles.Clear ();
		}


		private void OnBoardSizeChanged (int col, int row) {
			Redraw ();
		}
	}
}
