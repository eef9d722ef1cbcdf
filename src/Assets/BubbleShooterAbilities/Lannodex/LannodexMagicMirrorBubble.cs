/*
 * A mirror bubble in layer 1 covers the layer-0 bubble of its cell, and its colour reads and
 * writes that covered bubble. When a colored or triple-dent-gum bubble lands beside it, or a
 * neighbour pops by PopCondition.Primary, it recolors the covered bubble at most once per turn. It
 * then locks the board, and after a fixed wait it unlocks the board and activates the covered
 * bubble. Popping or dropping either bubble takes the other along. Update re-acquires the covered
 * bubble and keeps the animator colour in sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
	public class LannodexMagicMirrorBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded, IHandleZOrderOnBoard
	{
		/// <summary>
		/// Layer 1 keeps the mirror apart from the bubble it covers, which OnTurnStart and Update
		/// fetch from layer 0.
		/// </summary>
		private const int LAYER = 1;

		[SerializeField] private GameObject m_artPrefab;
		[SerializeField] private AudioClip morphSfx;
		/// <summary>
		/// Static, so every mirror shares one sound cooldown: several recolors within 0.35 s play
		/// the morph sound once.
		/// </summary>
		private static float m_timeLastFoundEffectPlayed;
		private const float timeBetweenSoundEffects = .35f;

		public override int layer { get { return LAYER; } }

		/// <summary>
		/// Incremented on each turn start. RerollColor refetches the board's colours only when this
		/// differs from the static lastUpdated.
		/// </summary>
		private int turnCount;
		private List<BubbleColorMask> colorSequence;
		/// <summary>
		/// Reset in OnTurnStart. It lets RerollColor recolor once per turn however many triggers
		/// fire.
		/// </summary>
		private bool hasRolledThisTurn;
		/// <summary>
		/// Static cache shared by all mirrors. It starts at -1, so the first reroll by any mirror
		/// always fetches the board colours, since turnCount is never negative.
		/// </summary>
		private static int lastUpdated = -1;
		private static BubbleColorMask cachedBubbleColorsOnBoard;

		private IBubble m_affectedBubble;

		/// <summary>
		/// When the value changes, the setter moves the drop and pop subscriptions from the old
		/// covered bubble to the new one and re-runs z-ordering. Assigning the same value does
		/// nothing.
		/// </summary>
		private IBubble affectedBubble
		{
			get { return m_affectedBubble; }
			set
			{
				if (m_affectedBubble != value)
				{
					if (m_affectedBubble != null)
					{
						m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
						m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
					}

					m_affectedBubble = value;

					HandleZOrderingOnBoard();

					if (m_affectedBubble != null)
					{
						m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
						m_affectedBubble.PopEvent += OnAffectedBubblePopped;
					}
				} 
			}
		}

		private void OnAffectedBubblePopScheduled( IBubble obj )
		{
			bubbleColorMask = obj.bubbleColorMask;
			m_artEffectAnimator.SetInteger( AnimatorColorKey, GetAnimatorInt( obj.bubbleColorMask ) );
			m_artEffectAnimator.SetBool( AnimatorSwappingKey, false );
		}

		/// <summary>
		/// The mirror has no colour of its own. A read returns the covered bubble's colour, or None
		/// without one. A write recolors the covered bubble and is ignored without one.
		/// </summary>
		public override BubbleColorMask bubbleColorMask
		{
			get {
				if (affectedBubble != null)
				{
					return affectedBubble.bubbleColorMask;
				}
				return BubbleColorMask.None;
			}
			set
			{
				if (affectedBubble != null)
				{
					BubbleColorMask oldBubbleColorMask = affectedBubble.bubbleColorMask;

					affectedBubble.bubbleColorMask = value;

					// The sound plays only on a real colour change, and only when more than 0.35 s
					// have passed since any mirror last played it.
					if (affectedBubble.bubbleColorMask != oldBubbleColorMask
						&& morphSfx != null
						&& Time.time > m_timeLastFoundEffectPlayed + timeBetweenSoundEffects)
					{
						m_timeLastFoundEffectPlayed = Time.time;
						AudioManager.instance.PlaySoundEffect( morphSfx );
					}
				}

				return;
			}
		}

		/// <summary>
		/// Skips starting a second coroutine while one runs. If the colour changed meanwhile,
		/// Update calls this again once m_isAnimating clears.
		/// </summary>
		private void UpdateArt()
		{
			// If we are already in an animation, don't bother restarting it.
			if (!m_isAnimating)
			{
				m_isAnimating = true;
				StartCoroutine( UpdateArtRoutine( bubbleColorMask ) );
			}
		}

		/// <summary>
		/// The swap flag is cleared before the base drop sequence so the animator leaves its
		/// swapping state.
		/// </summary>
		protected override IEnumerator DropSequenceRoutine()
		{
			if (m_artEffectAnimator != null)
			{
				m_artEffectAnimator.SetBool( AnimatorSwappingKey, false );
			}
			return base.DropSequenceRoutine();
		}

		/// <summary>
		/// Same as for dropping: the swap flag is cleared before the base pop sequence.
		/// </summary>
		protected override IEnumerator PopSequenceRoutine()
		{
			if (m_artEffectAnimator != null)
			{
				m_artEffectAnimator.SetBool( AnimatorSwappingKey, false );
			}
			return base.PopSequenceRoutine();
		}

		/// <summary>
		/// The colour is captured when the routine starts. The target colour is set with the swap
		/// flag on, then after 0.35 s it is set again with the flag off, and m_isAnimating is
		/// cleared.
		/// </summary>
		private IEnumerator UpdateArtRoutine( BubbleColorMask bubbleColorMask )
		{
			var animatorColorInt = GetAnimatorInt( bubbleColorMask );
			m_artEffectAnimator.SetInteger( AnimatorColorKey, animatorColorInt );
			m_artEffectAnimator.SetBool( AnimatorSwappingKey, true );
			yield return new WaitForSeconds( timeBetweenSoundEffects );
			m_artEffectAnimator.SetInteger( AnimatorColorKey, animatorColorInt );
			m_artEffectAnimator.SetBool( AnimatorSwappingKey, false );
			m_isAnimating = false;
		}

		private const int AnimatorDefault = 0;
		private const int AnimatorBlue = 1;
		private const int AnimatorYellow = 2;
		private const int AnimatorGreen = 3;
		private const int AnimatorPurple = 4;
		private const int AnimatorRed = 5;
		private const int AnimatorTeal = 6;

		/// <summary>
		/// Maps a colour mask to the Animator "Color" integer; note Yellow is 2 and Green is 3. Any
		/// other value returns the default, and it is logged unless the bubble is popped or
		/// dropped.
		/// </summary>
		private int GetAnimatorInt( BubbleColorMask bubbleColorMask )
		{
			switch (bubbleColorMask)
			{
				case BubbleColorMask.None:
					return AnimatorDefault;
				case BubbleColorMask.Blue:
					return AnimatorBlue;
				case BubbleColorMask.Green:
					return AnimatorGreen;
				case BubbleColorMask.Purple:
					return AnimatorPurple;
				case BubbleColorMask.Red:
					return AnimatorRed;
				case BubbleColorMask.Teal:
					return AnimatorTeal;
				case BubbleColorMask.Yellow:
					return AnimatorYellow;
				default:
					if (!isPopped && !isDropped)
					{
						LogIt.Error( this, "Unknown bubbleColorMask " + bubbleColorMask );
					}
					return AnimatorDefault;
			}
		}

		private const string AnimatorColorKey = "Color";
		private const string AnimatorSwappingKey = "Swaping";

		private Animator m_artEffectAnimator;

		private readonly VectorHex[] neighborIndices = new VectorHex[6];

		private bool m_isAnimating;

		/// <summary>
		/// When the covered bubble drops, the mirror drops as well, calling RemoveLock first if it
		/// isn't poppable. The covered bubble is then told to PopIgnoreDrop.
		/// </summary>
		private void OnAffectedBubbleDropped(IBubble obj)
		{
			if (!isPoppable)
			{
				RemoveLock();
			}
			Drop();
			obj.PopIgnoreDrop();
			affectedBubble = null;
		}

		/// <summary>
		/// The link is cleared before Pop, so Pop finds no covered bubble and does not pop it a
		/// second time.
		/// </summary>
		private void OnAffectedBubblePopped(IBubble bubble)
		{
			affectedBubble = null;
			if (!isPoppable)
			{
				RemoveLock();
			}
			Pop();
		}

		/// <summary>
		/// The link is cached and cleared before base.Pop, which detaches the event handlers. The
		/// covered bubble is then popped only if it is not already popped, dropped or scheduled, so
		/// the two bubbles cannot keep triggering each other.
		/// </summary>
		public override void Pop()
		{
			var cachedAffectedBubble = affectedBubble;
			affectedBubble = null;
			base.Pop();

			if ( cachedAffectedBubble != null && !cachedAffectedBubble.isPopped && !cachedAffectedBubble.isDropped && !cachedAffectedBubble.isScheduledToPop)
			{
				cachedAffectedBubble.Pop();
			}
		}

		/// <summary>
		/// Dropping the mirror pops, rather than drops, the covered bubble, under the same guards
		/// as Pop.
		/// </summary>
		public override void Drop()
		{
			var cachedAffectedBubble = affectedBubble;
			affectedBubble = null;
			base.Drop();

			if ( cachedAffectedBubble != null && !cachedAffectedBubble.isPopped && !cachedAffectedBubble.isDropped && !cachedAffectedBubble.isScheduledToPop)
			{
				cachedAffectedBubble.Pop();
			}
		}

		/// <summary>
		/// Resets the turn counter, finds the animator in the spawned art and adds a lock. The drop
		/// and pop handlers call RemoveLock when isPoppable is false.
		/// </summary>
		public override void OnSpawn()
		{
			SetArt( m_artPrefab, artPlacement );

			turnCount = 0;
			base.OnSpawn();
			GetArtAnimator( artPlacement );
			AddLock();
		}

		private void GetArtAnimator( Transform artParent )
		{
			m_artEffectAnimator = artParent.GetComponentInChildren<Animator>();
			m_artEffectAnimator.SetInteger( AnimatorColorKey, AnimatorDefault );
			m_artEffectAnimator.SetBool( AnimatorSwappingKey, false );
		}

		/// <summary>
		/// Clearing the link unsubscribes from the covered bubble's events before the base despawn.
		/// </summary>
		public override void OnDespawn()
		{
			affectedBubble = null;
			base.OnDespawn();
		}

		/// <summary>
		/// Each turn re-reads layer 0 of the same cell, so a bubble that replaced the covered one
		/// becomes the new link.
		/// </summary>
		public void OnTurnStart()
		{
			hasRolledThisTurn = false;
			turnCount++;
			affectedBubble = board.GetCell(Position,0);
		}

		public void OnBubbleLanded(IBubble bubble)
		{
			if (isDropped || isPopped || isScheduledToPop)
			{
				return;
			}

			// Only colored and triple-dent-gum bubbles landing in an adjacent cell trigger a
			// reroll.
			if (bubble is ColoredBubble || bubble is TripleDentGumBubble)
			{
				if (Position.IsNeighbor(bubble.Position))
				{
					RerollColor();
				}
			}
		}

		/// <summary>
		/// Ignores its own pop and the covered bubble's pop. It also ignores pops while it is
		/// leaving, pops of non-neighbours, and any pop not caused by PopCondition.Primary.
		/// </summary>
		public void OnBubblePopped(IBubble bubble)
		{
			if (bubble == this || bubble == affectedBubble)
			{
				return;
			}
			if (isScheduledToPop || isDropped || isPopped)
			{
				return;
			}

			if (!Position.IsNeighbor(bubble.Position))
			{
				return;
			}
			if ( bubble.wasPoppedBy != PopCondition.Primary )
			{
				return;
			}

			RerollColor();
		}

		public void OnBubblePopEnded(IBubble bubble)
		{
		}

		/// <summary>
		/// Example: with Red, Blue and Green on the board and a Red covered bubble, Blue or Green
		/// is picked. The covered art then gets sorting order col + row * colCount on the "Board"
		/// layer. The board is locked until CheckInASecond unlocks it.
		/// </summary>
		private void RerollColor()
		{
			if (!hasRolledThisTurn)
			{
				if (turnCount != lastUpdated)
				{
					cachedBubbleColorsOnBoard = board.GetBubbleColorsOnBoard();
					lastUpdated = turnCount;
				}

				bubbleColorMask = GetNextColor(cachedBubbleColorsOnBoard);

				UpdateArt();

				SortingOrder sortOrder = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
				if (!sortOrder)
				{
					sortOrder = affectedBubble.bubbleArt.AddComponent<SortingOrder>();
				}
				sortOrder.sortingOrder = affectedBubble.col + affectedBubble.row * board.colCount;

				SetSortingLayer sortLayer = affectedBubble.bubbleArt.GetComponent<SetSortingLayer>();
				if (!sortLayer)
				{
					sortLayer = affectedBubble.bubbleArt.AddComponent<SetSortingLayer>();
				}
				sortLayer.sortingLayer = "Board";

				hasRolledThisTurn = true;
				LockBoard();
				StartCoroutine(CheckInASecond());
			}
		}

		/// <summary>
		/// Polls each frame. It re-acquires the covered bubble while there is none, and restarts
		/// the art animation whenever the animator's colour disagrees with the current colour.
		/// </summary>
		private void Update()
		{
			if (isPopped || isDropped)
			{
				return;
			}

            if (affectedBubble == null && board != null)
            {
                affectedBubble = board.GetCell(Position, 0);
            }

            if ( m_isAnimating )
			{
				return;
			}

			if (m_artEffectAnimator.GetInteger(AnimatorColorKey) != GetAnimatorInt(bubbleColorMask))
			{
				UpdateArt();
			}
		}

		/// <summary>
		/// Candidates are the board's colours minus the current one. If none remain, for example
		/// when only the current colour is on the board, the colour stays the same. Random.Range
		/// with ints excludes the upper bound, so any candidate index is valid.
		/// </summary>
		private BubbleColorMask GetNextColor(BubbleColorMask colorPool)
		{
			List<BubbleColorMask> enumerable = new List<BubbleColorMask>();

			IEnumerable<BubbleColorMask> colorPoolEnumerable = colorPool.GetEnumerable();
			foreach ( BubbleColorMask color in colorPoolEnumerable)
			{
				if (color != bubbleColorMask)
				{
					enumerable.Add(color);
				}
			}

			if (enumerable.Count == 0)
			{
				return bubbleColorMask;
			}
			int randomIndex = Random.Range(0, enumerable.Count);

			return enumerable[randomIndex];
		}

		/// <summary>
		/// After the fixed wait, releases the lock taken in RerollColor and activates the covered
		/// bubble if it is still linked.
		/// </summary>
		private IEnumerator CheckInASecond()
		{
			yield return new WaitForSeconds(0.919f);
			UnlockBoard();

			if (affectedBubble != null)
			{
				affectedBubble.Activate();
			}
		}

		/// <summary>
		/// Places the mirror's renderers just above the covered bubble. Example: col 2, row 3 and
		/// 10 columns give 32. The mirror's renderers then get consecutive orders from (32 + 1) *
		/// SortingOrder.multiplier, in the order GetTransformsInSortOrder returns them.
		/// </summary>
		public void HandleZOrderingOnBoard()
		{
			if (affectedBubble == null)
			{
				return;
			}

			SortingOrder sortOrder = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
			if (!sortOrder)
			{
				sortOrder = affectedBubble.bubbleArt.AddComponent<SortingOrder>();
			}
			sortOrder.sortingOrder = affectedBubble.col + affectedBubble.row * board.colCount;
			int newOrder = (sortOrder.sortingOrder + 1) * SortingOrder.multiplier;

			List<Transform> transformList = bubbleArt.transform.GetTransformsInSortOrder();
			foreach (Transform transform in transformList)
			{
				Renderer render = transform.GetComponent<Renderer>();
				if (render != null)
				{
					render.sortingOrder = newOrder++;
				}
			}
		}
	}
}
