/*
 * Level-editor brush that places a DoubleColorBubble, taking the left half from the editor's first
 * active paint and the right half from its second. Each left or right click copies those paints
 * into per-half settings: a fixed color, a random color, or a random complement. OnClick then
 * empties the grid cell, copies the settings onto a new bubble and normalizes it. Two preview
 * animators on the brush show the current halves.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex.LevelEditor
{
	using System;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using QuameVio.BubbleShooter;
	using QuameVio.BubbleShooter.LevelEditor;

	public class DoubleColorPaintable : BubblePaintable
	{
		private BubbleColorMask m_rightColor;

		bool isRightRandomizable;

		ColorRandomizer rightColorRandomizer;

		bool isRightRandomComplement;

		RandomComplementMethod rightRandomComplementMethod;

		BubbleColorMask m_leftColor;

		bool isLeftRandomizable;

		ColorRandomizer leftColorRandomizer;

		bool isLeftRandomComplement;

		RandomComplementMethod leftRandomComplementMethod;

		[SerializeField]
		Transform m_leftArtParent;

		[SerializeField]
		Transform m_rightArtParent;

		[SerializeField]
		Animator m_artPrefab;

		Animator m_leftAnimator;

		Animator m_rightAnimator;

		/// <summary>
		/// Both halves are instantiated from one prefab, and every child is moved to this object's
		/// layer so the art renders with the brush. The preview starts as Blue on the left and Red
		/// on the right.
		/// </summary>
		void Awake()
		{
			m_leftAnimator = Instantiate(m_artPrefab, m_leftArtParent.position, m_leftArtParent.rotation, m_leftArtParent);
			foreach (Transform child in m_leftAnimator.GetComponentsInChildren<Transform>())
			{
				child.gameObject.layer = this.gameObject.layer;
			}
			m_rightAnimator = Instantiate(m_artPrefab, m_rightArtParent.position, m_rightArtParent.rotation, m_rightArtParent);
			foreach (Transform child in m_rightAnimator.GetComponentsInChildren<Transform>())
			{
				child.gameObject.layer = this.gameObject.layer;
			}

			m_leftColor = BubbleColorMask.Blue;
			m_rightColor = BubbleColorMask.Red;
			m_leftAnimator.SetBool(m_leftColor.ToString(), true);
			m_rightAnimator.SetBool(m_rightColor.ToString(), true);
		}

		protected override void OnLeftClick(PointerEventData eventData)
		{
			// Refreshes the colors before the base click handling runs, so the settings match the
			// current paints.
			UpdateColors();
			base.OnLeftClick(eventData);
		}

		protected override void OnRightClick(PointerEventData eventData)
		{
			UpdateColors();
			base.OnRightClick(eventData);
		}

		void UpdateColors()
		{
			// Searches the scene for the editor on every click. If none is found, the previous
			// settings are kept and the previews are not updated.
			var le = UnityEngine.Object.FindObjectOfType<LevelEditor>();
			if (le == null)
			{
				LogIt.Error(this, "null levelEditor");
				return;
			}

			// A paint of any type other than these three leaves the left settings from the
			// previous click untouched.
			if (le.activePaint1 is ColoredBubblePaintable)
			{
				m_leftColor = (le.activePaint1 as ColoredBubblePaintable).color;
				isLeftRandomizable = false;
				leftColorRandomizer = null;
				isLeftRandomComplement = false;
				leftRandomComplementMethod = default(RandomComplementMethod);
			}
			else if (le.activePaint1 is RandomBubblePaintable)
			{
				m_leftColor = BubbleColorMask.None;
				isLeftRandomizable = true;
				leftColorRandomizer = (le.activePaint1 as RandomBubblePaintable).colorRandomizer;
				isLeftRandomComplement = false;
				leftRandomComplementMethod = default(RandomComplementMethod);
				
			}
			else if (le.activePaint1 is RandomComplementBubblePaintable)
			{
				m_leftColor = BubbleColorMask.None;
				isLeftRandomizable = true;
				leftColorRandomizer = (le.activePaint1 as RandomComplementBubblePaintable).colorRandomizer;
				isLeftRandomComplement = true;
				leftRandomComplementMethod = (le.activePaint1 as RandomComplementBubblePaintable).randomComplementMethod;
			}


			// Same three cases as the left half, read from the second active paint.
			if (le.activePaint2 is ColoredBubblePaintable)
            {
				m_rightColor = (le.activePaint2 as ColoredBubblePaintable).color;
				isRightRandomizable = false;
				rightColorRandomizer = null;
				isRightRandomComplement = false;
				rightRandomComplementMethod = default(RandomComplementMethod);
			}
			else if (le.activePaint2 is RandomBubblePaintable)
			{
				m_rightColor = BubbleColorMask.None;
				isRightRandomizable = true;
				rightColorRandomizer = (le.activePaint2 as RandomBubblePaintable).colorRandomizer;
				isRightRandomComplement = false;
				rightRandomComplementMethod = default(RandomComplementMethod);

			}
			else if (le.activePaint2 is RandomComplementBubblePaintable)
			{
				m_rightColor = BubbleColorMask.None;
				isRightRandomizable = true;
				rightColorRandomizer = (le.activePaint2 as RandomComplementBubblePaintable).colorRandomizer;
				isRightRandomComplement = true;
				rightRandomComplementMethod = (le.activePaint2 as RandomComplementBubblePaintable).randomComplementMethod;
			}


			UpdateAnimators();
		}

        void UpdateAnimators()
        {
			SetColorOnAnimator(m_leftAnimator, m_leftColor);
			SetColorOnAnimator(m_rightAnimator, m_rightColor);
		}

		void SetColorOnAnimator(Animator anim, BubbleColorMask color)
		{
			// Unlike the bubble's version, a null animator is skipped silently and the art is not
			// reactivated.
			if (anim != null)
			{
				bool none = color == BubbleColorMask.None;
				bool red = color == BubbleColorMask.Red;
				bool blue = color == BubbleColorMask.Blue;
				bool green = color == BubbleColorMask.Green;
				bool yellow = color == BubbleColorMask.Yellow;
				bool teal = color == BubbleColorMask.Teal;
				bool purple = color == BubbleColorMask.Purple;

				anim.SetBool("colorless", none);
				anim.SetBool("red", red);
				anim.SetBool("blue", blue);
				anim.SetBool("green", green);
				anim.SetBool("yellow", yellow);
				anim.SetBool("teal", teal);
				anim.SetBool("purple", purple);
			}
		}

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			var bubble = GetBubble(levelEditor) as QuameVio.Lannodex.Bubbles.DoubleColorBubble;

			// Clean up any existing cells
			var oldbubbles = levelEditor.board.GetCells(gridPosition);
			// Destroys everything that occupied the cell before placing the new bubble. If
			// GetBubble yields no DoubleColorBubble, SetCell still runs with null, leaving the
			// cell empty.
			levelEditor.board.RemoveCells(gridPosition);

			foreach (var oldBubble in oldbubbles)
			{
				UnityEngine.Object.Destroy(oldBubble.gameObject);
			}

			if (bubble != null)
			{
				bubble.isRandomizable = isLeftRandomizable || isRightRandomizable;

				// Set Left Color
				bubble.LeftColor = m_leftColor;
				bubble.isLeftRandomizable = isLeftRandomizable;
				if (isLeftRandomizable)
				{
					// The shared colorRandomizer and randomType are set here and may then be
					// replaced in the right-half block, so when both halves are random the right
					// half's randomizer is the one Randomize(true) resets.
					bubble.colorRandomizer = leftColorRandomizer;
					bubble.randomType = leftColorRandomizer.randomType;
					bubble.leftColorRandomizer = leftColorRandomizer;
					bubble.leftRandomType = leftColorRandomizer.randomType;
					bubble.isLeftRandomComplement = isLeftRandomComplement;
					bubble.leftRandomComplementMethod = leftRandomComplementMethod;
				}

				// Set Right Color
				bubble.RightColor = m_rightColor;
				bubble.isRightRandomizable = isRightRandomizable;
				if (isRightRandomizable)
				{
					bubble.colorRandomizer = rightColorRandomizer;
					bubble.randomType = rightColorRandomizer.randomType;
					bubble.rightColorRandomizer = rightColorRandomizer;
					bubble.rightRandomType = rightColorRandomizer.randomType;
					bubble.isRightRandomComplement = isRightRandomComplement;
					bubble.rightRandomComplementMethod = rightRandomComplementMethod;
				}

				// Sets random halves to None and writes their type labels, so the editor shows
				// what will be rolled.
				bubble.Normalize();
			}

			this.SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
