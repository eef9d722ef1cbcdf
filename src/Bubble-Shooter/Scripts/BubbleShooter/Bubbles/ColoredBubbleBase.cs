/*
 * Gives a bubble a color that can be left as a labelled placeholder and later filled in at random
 * through a shared ColorRandomizer, and lets it pop together with its same-colored neighbors.
 * Normalize clears the color and writes a type code into the label, and Randomize picks a color
 * and clears the label again. Activate runs a breadth-first search over neighboring grid cells
 * from this bubble. If the matching chain covers three or more distinct positions, each bubble in
 * it is scheduled to pop with a delay that grows with its distance. OnSpawn drops the randomizer
 * reference, so one must be assigned before the next randomize call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuameVio.BubbleShooter
{
	public class ColoredBubbleBase : BaseBubble, IRandomizable
	{
		[SerializeField] bool m_isRandomizable = false;
		[SerializeField] TextMesh randomBubbleText;

		public ColorRandomizer colorRandomizer { get; set; }
		public virtual bool isLayer{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Any color assignment wipes the placeholder label, so a bubble that gets a real color no
		/// longer shows its random type code.
		/// </summary>
		public override BubbleColorMask bubbleColorMask{
			get{
				return base.bubbleColorMask;
			}
			set{
				base.bubbleColorMask = value;

				if(randomBubbleText)
				{
					randomBubbleText.text = string.Empty;
				}
			}
		}
		#region IRandomizable

		public virtual bool isRandomizable{
			get{
				return m_isRandomizable;
			}
			set{
				m_isRandomizable = value;
			}
		}
		public RandomType randomType { get; set; }
		public bool isRandomComplement { get; set; }
		public RandomComplementMethod randomComplementMethod { get; set; }

		[ContextMenu("Randomize Me")]
		public virtual void Randomize(bool forced)
		{
			if(!isRandomizable) return;

			if(forced)
			{
				// The forced path resets the randomizer's active random bubble and always takes a
				// plain random color, ignoring the complement settings.
				colorRandomizer.ResetActiveRandomBubble();
				bubbleColorMask = colorRandomizer.GetRandomColor();

				HandleOnScreenEnter();

				if(randomBubbleText != null)
				{
					randomBubbleText.text = string.Empty;
				}

			}
			else
			{
				Randomize();
			}
		}

		[ContextMenu("Randomize Me")]
		public virtual void Randomize()
		{
			if(!isRandomizable) return;
			if(!isRandomComplement)
			{
				bubbleColorMask = colorRandomizer.GetRandomColor();
			}
			else if(randomComplementMethod == RandomComplementMethod.Once)
			{
				bubbleColorMask = colorRandomizer.GetRandomComplementOnce();
			}
			else
			{
				bubbleColorMask = colorRandomizer.GetRandomComplementEach();
			}

			HandleOnScreenEnter(); 
			if(randomBubbleText != null)
			{
				randomBubbleText.text = string.Empty;
			}
		}

		public virtual void Normalize()
		{
			if(!isRandomizable) return;

			// None keeps the bubble colorless while it waits as a placeholder, so it cannot join a
			// same-color chain.
			bubbleColorMask = BubbleColorMask.None;


			string randomType = colorRandomizer.randomType.ToString().ToUpper();

			if(isRandomComplement)
			{
				// The first letter of the type name is replaced by 'O' for Once or 'E' for Each,
				// and the rest is kept, so a name reading "XYZ" becomes "OYZ".
				randomType = (randomComplementMethod == RandomComplementMethod.Once ? 'O' : 'E') + randomType.Substring(1, randomType.Length - 1);
			}

			// The color has already been cleared above, so a bubble without a label still ends up
			// colorless.
			if(!randomBubbleText)
			{
				Debug.LogError("Cannot find randomBubbleText on " + randomType);
				return;
			}
			randomBubbleText.text = randomType;
		}

		#endregion

		#region Activate

		public override void Activate()
		{
			List<BubbleDistance> bubblesInChain = GetConnectedBubblesWithSameColor(this);
			// Distinct positions are counted rather than bubbles because a cell can hold several
			// bubbles; two bubbles in one cell plus one neighbor give only 2 positions, so nothing
			// pops.
			HashSet<VectorHex> differentFiguresCount = new HashSet<VectorHex>();

			foreach(BubbleDistance distanceInfo in bubblesInChain)
			{
				if(!differentFiguresCount.Contains(distanceInfo.bubble.Position))
				{
					differentFiguresCount.Add(distanceInfo.bubble.Position);
				}
			}
			if(differentFiguresCount.Count >= 3)
			{
				m_wasPoppedBy = PopCondition.SharedColors;

				float delay = 0;
				float popTimePerUnitDistance = .1f;
				foreach(BubbleDistance distanceInfo in bubblesInChain)
				{
					distanceInfo.bubble.wasPoppedBy = PopCondition.SharedColors;
					// The chain includes this bubble at distance 0, so it pops with delay 0 and a
					// bubble two steps away pops at 0.2.
					distanceInfo.bubble.SchedulePop(delay + popTimePerUnitDistance * distanceInfo.distance,false);
				}
			}

			// Base activation runs whether or not the chain was large enough to pop.
			base.Activate();
		}

		protected virtual List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble)
		{
			List<BubbleDistance> connectedBubbles = new List<BubbleDistance>();
			HashSet<IBubble> connectedBubbleSet = new HashSet<IBubble>();
			var distanceToCheck = new List<BubbleDistance>();
			var bubblesToCheck = new List<IBubble>();

			// SANITY
			if(!firstBubble.bubbleColorMask.HasColor()) return connectedBubbles;
			// Exception for bubbles inside BubbleBag Colletor
			// Non poppable bubbles cannot pop with theri neighbors
			if(!firstBubble.isPoppable) return connectedBubbles;
			// PROCEED

			distanceToCheck.Add(new BubbleDistance(firstBubble,0));
			bubblesToCheck.Add(firstBubble);
			VectorHex[] neighbors = new VectorHex[6];

			// Items are always taken from the front of the list, so the search is breadth-first
			// and each distance is the hop count along same-colored bubbles.
			while (distanceToCheck.Count > 0) 
			{
				BubbleDistance distanceInfo = distanceToCheck[0];
				connectedBubbles.Add(distanceInfo);
				connectedBubbleSet.Add(distanceInfo.bubble);
				distanceToCheck.RemoveAt(0);
				bubblesToCheck.RemoveAt(0);

				// For each component in the bubble list, add to the bubble list all its immediate neighbors that are part of the grid, valid, and not to be found in the list already, as this indicates that they have been added already.
				// Nota Bene: if the list bubblesToCheck was not intended as a queue, a neighbor could potentially be in the list more than once if it has more than one neighbor already on the list

				distanceInfo.bubble.Position.GetNeighborsNonAlloc(neighbors);

				for(int i = 0; i < neighbors.Length; i++)
				{
					if(!board.IsValidGridPosition(neighbors[i])) continue;

					List<IBubble> bubbles = board.GetCells(neighbors[i]);
					if (bubbles != null && bubbles.Count > 0) 
					{
						for(int j = 0; j < bubbles.Count; j++)
						{
							var bubble = bubbles[j];
							if(bubble == null) continue;
							// Non poppable bubbles cannot pop with theri neighbors
							if(!bubble.isPoppable) continue;

							// If this component has not yet been checked...
							if(connectedBubbleSet.Contains(bubble) || bubblesToCheck.Contains(bubble)) continue;
							// Bubbles that are already popping, popped or dropped are skipped so
							// they are not scheduled a second time by a new chain.
							if(bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped) continue;
							// Every candidate is matched against the starting bubble's mask, not
							// against the bubble it was reached from.
							if(!bubble.bubbleColorMask.IsColor(firstBubble.bubbleColorMask)) continue;

							distanceToCheck.Add(new BubbleDistance(bubble, distanceInfo.distance + 1));
							bubblesToCheck.Add(bubble);
						}
					}
				}
					
			}

			// The starting bubble is the first entry, so a lone bubble returns one item; the list
			// is empty when the start has no color or cannot pop.
			return connectedBubbles;
		}

		#endregion

		static string GetName<TBubble, TValue>(Expression<System.Func<TBubble, TValue>> property)
		{
			return PropertyHelper<TBubble>.GetProperty(property).Name;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so none of these five keys may already be
		/// present in the base map.
		/// </summary>
		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> keyMap = base.KeyAndPropertyNameMapping();
			keyMap.Add("colorMask", GetName((BaseBubble x) => x.bubbleColorMask));
			keyMap.Add("isRandomizable", GetName((ColoredBubble x) => x.isRandomizable));
			keyMap.Add("randomType", GetName((ColoredBubble x) => x.randomType));
			keyMap.Add("isRandomComplement", GetName((ColoredBubble x) => x.isRandomComplement));
			keyMap.Add("randomComplementMethod", GetName((ColoredBubble x) => x.randomComplementMethod));
			return keyMap;
		}

		public override void OnSpawn()
		{
			colorRandomizer = null;
			base.OnSpawn();
		}
	}

	/// <summary>
	/// Pairs a bubble with its hop count from the bubble where the chain search began.
	/// </summary>
	public class BubbleDistance
	{
		public IBubble bubble;
		public int distance;

		public BubbleDistance(IBubble bubble, int distance)
		{
			this.bubble = bubble;
			this.distance = distance;
		}
	}
}
