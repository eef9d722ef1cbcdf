/*
 * Makes a bubble that takes on the colour of a regular bubble landing on its cell, and that moves
 * itself between board layers during a turn. mirrorHitColor is static, so all duplicators share
 * one last-hit colour; each OnSpawn clears it. On turn start the bubble moves to layer 1.
 * OnInterruptBubbleLanding records the colour of a regular bubble aimed at its cell, and
 * OnBubbleLanded pops a bubble that lands there. After all pops it returns to layer 0. At turn end
 * every live, poppable duplicator adopts the shared colour, or None if no hit was recorded. The
 * layer setter keeps the board entry in step with the layer value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class LannodexDuplicatorBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded, IHandleTurnEnd, IHandleBubbleActionAfterPoppingAll, IHandleInterruptBubbleLanding
	{
		[SerializeField]
		GameObject m_artPrefab;

        static BubbleColorMask? mirrorHitColor = null;
        public override BubbleColorMask bubbleColorMask {
            get {
                return base.bubbleColorMask;
            }

            set {
                base.bubbleColorMask = value;
                // The animator is updated only when art exists. The mask is still stored on the
                // base either way.
                if (bubbleArt) {
                    Animator animator = bubbleArt.GetComponent<Animator>();
                    int colorOrdinal = 0;
                    // Everything is checked first, so a multi-colour mask maps to Stat_Etc. Any
                    // single colour not listed below leaves the ordinal at 0.
                    if (BubbleColorMaskExtensions.IsEverything(bubbleColorMask))
                        colorOrdinal = (int)ColorState.Stat_Etc;
                    else if (bubbleColorMask == BubbleColorMask.Red)
                        colorOrdinal = (int)ColorState.Stat_Red;
                    else if (bubbleColorMask == BubbleColorMask.Blue)
                        colorOrdinal = (int)ColorState.Stat_Blue;
                    else if (bubbleColorMask == BubbleColorMask.Yellow)
                        colorOrdinal = (int)ColorState.Stat_Yellow;
                    else if (bubbleColorMask == BubbleColorMask.Purple)
                        colorOrdinal = (int)ColorState.Stat_Violet;
                    else if (bubbleColorMask == BubbleColorMask.Teal)
                        colorOrdinal = (int)ColorState.Stat_Orange;
                    else if (bubbleColorMask == BubbleColorMask.Green)
                        colorOrdinal = (int)ColorState.Stat_Green;
                    animator.SetInteger("Color", colorOrdinal);
                    // Reset is triggered after Color is set, so the animator picks up the new
                    // colour.
                    animator.SetTrigger("Reset");
                }
            }
        }

        public override int layer {
            get {
                return base.layer;
            }
            protected set {
                int prevLayer = base.layer;
                base.layer = value;
                // The board entry moves only on a real change of layer, and only if the board cell
                // at the old layer still holds this bubble. Otherwise the board is not touched.
                if(prevLayer != base.layer && board != null){
                    //look up
                    IBubble bubble = board.GetCell(this.col, this.row, prevLayer) as IBubble;
                    if(bubble == this){
                        board.RemoveCell(this.col, this.row, prevLayer);
                        board.SetCell(this.col, this.row, this, this.layer);
                        // Unity's physics layer is set back to the default layer 0 once the bubble
                        // has moved.
                        gameObject.layer = 0;
                    }
                }
            }
        }

        public override void Pop ()
		{
            // Pop sets Unity physics layer 8 before the base pop runs.
            gameObject.layer = 8;
			base.Pop ();
		}

		protected override IEnumerator PopSequenceRoutine ()
		{
			Animator animator = bubbleArt.GetComponent<Animator>();
			animator.SetBool("Popping", true);
			// It waits one frame so the animator can begin moving to the pop state before it is
			// polled.
			yield return new WaitForEndOfFrame();
			while (true) {
				while (animator.IsInTransition(0))
					yield return new WaitForEndOfFrame();
				AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
				// It keeps waiting while the animator is in a transition or while Duplicator_Pop
				// has not finished one full play (normalizedTime below 1). Then the base pop
				// sequence runs.
				if (state.IsName("Duplicator_Pop") && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
					yield return new WaitForEndOfFrame();
					continue;
				}
				break;
			}
			yield return StartCoroutine(base.PopSequenceRoutine ());
		}

		public override void Load(System.Collections.Generic.Dictionary<string, object> saveData)
		{
            base.Load(saveData);
			// The dictionary indexer throws if "layer" is missing. Convert.ToInt32 accepts any
			// boxed numeric value.
			layer = System.Convert.ToInt32 (saveData ["layer"]);
		}

		public override System.Collections.Generic.Dictionary<string, object> GetSaveData ()
		{
			Dictionary<string, object> data = base.GetSaveData ();
			// The saved layer is always 0, whatever the current layer is, so a loaded duplicator
			// goes back to layer 0 through the setter.
			data.Add ("layer", 0);
			return data;
		}

		public override void OnSpawn ()
		{
			SetArt(m_artPrefab, artPlacement);
            // This clears the colour shared by all duplicators, not only this one.
            mirrorHitColor = null;
            base.OnSpawn ();
		}

		public void OnBubbleLanded (IBubble bubble)
		{
			// Only a live bubble on exactly this cell is popped, and never one that is already
			// scheduled, popped or dropped.
			if (bubble.Position == Position && !bubble.isPopped && !bubble.isScheduledToPop && !bubble.isDropped) {
				bubble.Pop ();
			}
		}

        public void OnTurnStart ()
		{
			gameObject.layer = 0;
			// The physics layer is reset here and the board layer is raised to 1 through the
			// setter, which also moves the board entry.
			layer = 1;
		}

        public virtual void OnTurnEnd()
		{
            // Dropped, popping or non-poppable duplicators keep their colour.
            if (isDropped || isScheduledToPop || isPopped || !isPoppable) { return; }
            if (mirrorHitColor != null)
            {
                if (bubbleColorMask != mirrorHitColor.Value)
                {
                    // The setter is called only on a real change, which avoids retriggering the
                    // animator Reset.
                    bubbleColorMask = mirrorHitColor.Value;
                }
            }else{
	            bubbleColorMask = BubbleColorMask.None;
	        }
        }

		public void OnBubbleActionAfterPoppingAll ()
		{
			layer = 0;
		}

		public bool OnInterruptBubbleLanding (IBubble landingBubble, VectorHex position)
		{
            // Only Regular bubbles aimed at this cell record a colour. The shared field is updated
            // before this bubble's own mask.
            if (position == Position && landingBubble.bubbleType == BubbleTypes.Regular)
            {
                ColoredBubble newBubble = landingBubble as ColoredBubble;
                mirrorHitColor = newBubble.bubbleColorMask;
                bubbleColorMask = mirrorHitColor.Value;
            }
			// It always returns true, whatever the landing bubble or position.
			return true;
		}
	}
}
