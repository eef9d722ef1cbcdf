/*
 * Special bubble that, when activated, schedules pops along a column of nine rows with lower row
 * indices than its own. Rows are staggered in the hex layout, so odd steps also hit a neighbour
 * column. Each step is delayed more than the last, which makes a travelling wave.
 * SchedulePopAtPosition filters the items in each cell. ModifyPopEffectOnBubbleAndPop swaps in the
 * per-bubble effect, tags the pop cause and schedules the pop.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class VerticalZapBubble : BaseBubble
	{
		[SerializeField] private GameObject m_artPrefab;
		[SerializeField] private GameObject m_perBubblePopVFXPrefab;
		const int AFFECTED_HEIGHT = 9;
		[SerializeField] private float m_initialActivationDelay = 0.1f;
		[SerializeField] private float m_perBubblePopDelay = 0.10f;
		
		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			base.OnSpawn();
		}

		public override void Activate()
		{
			// The neighbour column depends on row parity: +1 on odd rows, -1 on even rows. For a
			// bubble at column 4, row 10, the offset is -1. Step 1 hits row 9 at columns 3 and 4,
			// step 2 hits row 8 at column 4, and step 3 hits row 7 at columns 3 and 4.
			var offsetCol = row % 2 == 1 ? 1 : -1;
			
			for (int i = 1; i <= AFFECTED_HEIGHT; i++)
			{				
				int tempRow = row - i;

				// With the default delays, step 1 pops at 0.1 + 0.1 = 0.2s and step 9 at 0.1 + 0.9
				// = 1.0s.
				float delayPop = i * m_perBubblePopDelay;

				if (i % 2 == 1)
				{
					SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(col + offsetCol, tempRow), m_initialActivationDelay + delayPop);
					SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(col, tempRow), m_initialActivationDelay + delayPop);
				}
				else
				{
					SchedulePopAtPosition(VectorHex.FromColumnRowCoordinates(col, tempRow), m_initialActivationDelay + delayPop);
				}
			}
			
			// The zap bubble itself pops after 0.05s, before any bubble in the column.
			SchedulePop(0.05f);
			base.Activate();
		}
		
		private void SchedulePopAtPosition(VectorHex position, float delayPop)
		{
			// Positions off the board or empty cells give a null or empty list and are skipped.
			var tempArray = board.GetCells(position);
			if (tempArray == null || tempArray.Count == 0)
			{
				return;
			}
			
			foreach(var tempItem in tempArray)
			{
				if(tempItem.isDropped || tempItem.isPopped)
				{
					continue;
				}

				if (tempItem.isPoppable)
				{
					// Skipping already-scheduled bubbles keeps their earlier pop delay and effect.
					if (!tempItem.isScheduledToPop)
					{
						ModifyPopEffectOnBubbleAndPop(tempItem as BaseBubble, delayPop);
					}
				}
				else if (tempItem is GhostBubble)
				{
					if ((tempItem as GhostBubble).IsInvisible)
					{
						// This return ends the whole cell, so any items listed after an invisible
						// ghost are not scheduled either.
						return; //Only the bottom bubble of this cell is visible. We do not want to kill the bottom one. 
					}
					
					ModifyPopEffectOnBubbleAndPop(tempItem as BaseBubble, delayPop);
				}
				else if (tempItem is LannodexMagicMirrorBubble)
				{
					ModifyPopEffectOnBubbleAndPop(tempItem as BaseBubble, delayPop);	
				}
				
				else if (tempItem is PrimeExplodeBubble)
				{
					if (!tempItem.isPopped)
					{
						ModifyPopEffectOnBubbleAndPop(tempItem as BaseBubble, delayPop);	
					}
				}
			}
		}

		void ModifyPopEffectOnBubbleAndPop(BaseBubble tempBubble, float delayPop)
		{
			if (tempBubble is VerticalZapBubble)
			{
				//You dont want to start a chain reaction here. 
				return;	
			}

			// The target's pop effect and pop cause are overridden before scheduling. Its own
			// isChainable flag is passed through unchanged.
			tempBubble.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;
			tempBubble.wasPoppedBy = PopCondition.ActionBubbleAffected;
			tempBubble.SchedulePop(delayPop, tempBubble.isChainable);
		}
	}
}
