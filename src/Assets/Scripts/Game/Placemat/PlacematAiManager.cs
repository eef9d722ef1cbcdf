/*
 * Drives wandering for placemat NPCs on a tile grid owned by a PlacematViewModel, advancing
 * movement by Time.deltaTime on each call. RunWalkingAiInData either idles every NPC or, with
 * walking enabled, sorts eligible NPCs into current walkers and free ones. It then randomly
 * promotes free NPCs up to a cap of ten concurrent walkers and idles the rest. A promoted NPC
 * either waves or gets a random destination whose footprint and tile path avoid blocked tiles and
 * other walkers' targets. Walkers move toward their target and, on arrival, snap to it and rest
 * for a random time. Scratch collections are fields reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class PlacematAiManager
	{
		#region fields
		private readonly PlacematViewModel m_parentPlacematViewModel;
		
		/// <summary>
		/// Rebuilt on each PickWalkDestination call from grid obstacles and walkers' targets, minus
		/// the moving NPC's own footprint. It is passed by ref, so the grid helper may fill it or
		/// replace it.
		/// </summary>
		private HashSet<int2> m_blockedPositions = new HashSet<int2>();

		//temp fields to minimise gc allocs
		private readonly HashSet<IPlacematNpcViewModel> m_walkingNpcs = new HashSet<IPlacematNpcViewModel>();
		private readonly List<IPlacematNpcViewModel> m_availableToWalkNpcs = new List<IPlacematNpcViewModel>();
		private readonly HashSet<IPlacematNpcViewModel> m_npcsToStartWalking = new HashSet<IPlacematNpcViewModel>();
		#endregion
		#region cnstr
		/// <summary>
		/// The parent view model supplies the grid size, the blocked-tile model, the NPC list and
		/// the conversions between tile and local positions.
		/// </summary>
		public PlacematAiManager(PlacematViewModel parent)
		{
			m_parentPlacematViewModel = parent;
		}
		#endregion

		#region Action Implementation
		/// <summary>
		/// Null input is only logged. Otherwise walkingEnabled chooses between idling every NPC and
		/// one step of the walking AI.
		/// </summary>
		public void RunWalkingAiInData(bool walkingEnabled
			, OneToOneDictionary<string, IPlacematNpcViewModel> placematViewModels
			, float walkSpeed, float minIdleTime, float maxIdleTime)
		{
			if (placematViewModels == null)
			{
				LogIt.Warn(this, "RunWalkingAiInData has nulls.");
				return;
			}
			if (!walkingEnabled)
			{
				IdleAllNpcs(placematViewModels, minIdleTime, maxIdleTime);
			}
			else
			{
				WalkAllNpcs(placematViewModels, walkSpeed, minIdleTime, maxIdleTime);
			}
		}

		/// <summary>
		/// Stops every NPC in place. An NPC whose rest time has already passed gets a new one
		/// between 0 and minWalkTime seconds ahead, so walking later resumes staggered. A rest time
		/// still in the future is kept.
		/// </summary>
		private void IdleAllNpcs(OneToOneDictionary<string, IPlacematNpcViewModel> placematNpcViewModels
			, float minWalkTime, float maxWalkTime)
		{
			if (placematNpcViewModels == null)
			{
				LogIt.Error(this, "null placematNpcViewModels");
				return;
			}
			foreach (IPlacematNpcViewModel npc in placematNpcViewModels.Values)
			{
				if (npc == null)
				{
					continue;
				}
				npc.IsWalking = false;
				npc.ShouldWave = false;
				npc.Direction = Vector2.zero;
				if (Time.time >= npc.EarliestWalkTime)
				{
					npc.EarliestWalkTime = Time.time + UnityEngine.Random.Range(0, minWalkTime);
				}
			}
		}

		private void WalkAllNpcs(OneToOneDictionary<string, IPlacematNpcViewModel> placematNpcViewModels,
			float walkSpeed,
			float minIdleTime,
			float maxIdleTime)
		{
			// The scratch collections still hold the previous call's contents, so they are emptied
			// before anything else runs.
			m_walkingNpcs.Clear();
			m_availableToWalkNpcs.Clear();
			m_npcsToStartWalking.Clear();
			if (placematNpcViewModels == null)
			{
				return;
			}
			foreach (IPlacematNpcViewModel npc in placematNpcViewModels.Values)
			{
				//not all npcs types can walk
				MivilinData data;
				if (!MivilinDatabase.Instance.TryGetData(npc.NpcTypeId, out data))
				{
					LogIt.Error(this, "Could not find MivilinData for " + npc.NpcTypeId);
					continue;
				}
				if (!data.CanWalk)
				{
					continue;
				}

				//check if enough time has passed since last time this npc was walking
				if (Time.time < npc.EarliestWalkTime)
				{
					continue;
				}

				//Wave animation is playing right now. 
				if (npc.ShouldWave)
				{
					continue;
				}

				// Only NPCs past their rest time and not waving get here. An NPC skipped above,
				// walker or not, is neither moved nor idled during this call.
				if (npc.IsWalking)
				{
					m_walkingNpcs.Add(npc);
				}
				else if (!npc.ShouldWave)
				{
					m_availableToWalkNpcs.Add(npc);
				}
			}

			// At most ten NPCs walk at once. With 7 walking and 5 free, min(3, 5) = 3 start
			// walking; with 12 walking, -2 is clamped to 0.
			int numNewNpcsToWalk = 10 - m_walkingNpcs.Count;
			numNewNpcsToWalk = Mathf.Min(numNewNpcsToWalk, m_availableToWalkNpcs.Count);
			numNewNpcsToWalk = Mathf.Clamp(numNewNpcsToWalk, 0, 10);

			// Picks are made without replacement, because each chosen NPC is removed from the free
			// list.
			for (int i = 0; i < numNewNpcsToWalk; ++i)
			{
				int randIndex = UnityEngine.Random.Range(0, m_availableToWalkNpcs.Count);
				m_npcsToStartWalking.Add(m_availableToWalkNpcs[randIndex]);
				m_availableToWalkNpcs.RemoveAt(randIndex);
			}

			// This is the same list, not a copy: after the removals it holds exactly the NPCs that
			// were not chosen.
			var idlingNpcs = m_availableToWalkNpcs;
			// New walkers are not in m_walkingNpcs, so their first movement happens on the next
			// call.
			StartWalkOrWave(m_npcsToStartWalking, minIdleTime, maxIdleTime);
			ContinueWalking(m_walkingNpcs, walkSpeed, minIdleTime, maxIdleTime);
			IdleNpcs(idlingNpcs);
		}

		private void IdleNpcs(List<IPlacematNpcViewModel> idlingNpcs)
		{
			if (idlingNpcs == null)
			{
				return;
			}
			foreach (IPlacematNpcViewModel npc in idlingNpcs)
			{
				//reset timers
				npc.IsWalking = false;
				npc.Direction = Vector2.zero;
			}
		}

		/// <summary>
		/// Moves each walker toward the center of its target tile by at most walkSpeed *
		/// Time.deltaTime, then updates both its local position and the tile it now occupies.
		/// </summary>
		private void ContinueWalking(HashSet<IPlacematNpcViewModel> walkingNpcs, float walkSpeed, float minIdleTime, float maxIdleTime)
		{
			foreach (IPlacematNpcViewModel npc in walkingNpcs)
			{
				int2 tileSize = MivilinDatabase.Instance.GetTileSize(npc.NpcTypeId);
				if (tileSize == int2.zero)
				{
					LogIt.Error(this, "Should not have a int2.zero tileSize.");
					continue;
				}
				Vector2 targetLocalPos = m_parentPlacematViewModel.GetLocalCenterPositionFromTilePosition(npc.TargetTilePosition, tileSize);
				Vector2 newPosition = Vector2.MoveTowards(npc.PlacematLocalPosition, targetLocalPos, walkSpeed * Time.deltaTime);
				npc.PlacematLocalPosition = newPosition;
				var newTilePosition = m_parentPlacematViewModel.GetTilePositionFromLocalPosition(newPosition, tileSize);
				npc.TilePosition = newTilePosition;

				if (npc != null)
				{
					npc.PlacematLocalPosition = newPosition;
					npc.IsWalking = true;
					// Arrival means a squared distance under 0.1, about 0.316 local units. The NPC
					// is snapped exactly to the target center, stopped, and made to rest for
					// minIdleTime to maxIdleTime seconds.
					if (Vector2.SqrMagnitude(targetLocalPos - newPosition) < 0.1f)
					{
						newPosition = m_parentPlacematViewModel.GetLocalCenterPositionFromTilePosition(npc.TargetTilePosition, tileSize);
						npc.PlacematLocalPosition = newPosition;
						npc.IsWalking = false;
						npc.Direction = Vector2.zero;
                        npc.EarliestWalkTime = Time.time + UnityEngine.Random.Range(minIdleTime, maxIdleTime);
					}
				}
			}
		}

		private void StartWalkOrWave(HashSet<IPlacematNpcViewModel> npcsToStartWalking,
			float minIdleTime,
			float maxIdleTime)
		{
			foreach (IPlacematNpcViewModel npc in npcsToStartWalking)
			{
				//Sometimes, instead of walking, the smf should wave
				bool isWaver = UnityEngine.Random.value < 0.25f;
				if (isWaver)
				{
					npc.ShouldWave = true;
					npc.EarliestWalkTime = Time.time + UnityEngine.Random.Range(minIdleTime, maxIdleTime);
				}
				else
				{
					int2 tileSize = MivilinDatabase.Instance.GetTileSize(npc.NpcTypeId);
					if (tileSize == int2.zero)
					{
						LogIt.Error(this, "Should not have a int2.zero tileSize.");
						continue;
					}
					int2 startPosition = npc.TilePosition;
					// If no destination is found, the NPC stays idle. It has already left the free
					// list, so IdleNpcs skips it this call, and it can be picked again on a later
					// call.
					int2? walkPosition = PickWalkDestination(startPosition, tileSize, m_parentPlacematViewModel);
					if (walkPosition != null)
					{
						npc.IsWalking = true;
						// Direction is the raw tile offset, so a start of (2,3) and a target of
						// (5,1) give (3,-2). The zero fallback never applies, because walkPosition
						// was checked above.
						npc.Direction = walkPosition - startPosition ?? Vector2.zero;
						npc.TargetTilePosition = walkPosition.Value;
					}
				}
			}
		}
		
		/// <summary>
		/// Makes one random attempt and returns the chosen footprint origin. It returns null if any
		/// destination footprint cell, or any cell on the line from the start to that origin, is
		/// blocked.
		/// </summary>
		private int2? PickWalkDestination(int2 startPosition, int2 npcSize, PlacematViewModel placematViewModel)
		{
			int width = placematViewModel.GridSize.x;
			int height = placematViewModel.GridSize.y;
			BasePlacematGrid.FillBlockedTilePositions(ref m_blockedPositions, placematViewModel.Model, null);
			FillWithOtherLannodexTargetTilePosition(m_blockedPositions, placematViewModel.NpcViewModels);
			// Clears the NPC's own current footprint so it cannot block its own move. This also
			// clears any other walker's target cells that overlap it.
			for (int x = 0; x < npcSize.x; ++x)
			{
				for (int y = 0; y < npcSize.y; ++y)
				{
					m_blockedPositions.Remove(startPosition + new int2(x, y));
				}
			}
			// Shrinks the random range so the whole footprint fits. On an 8-wide grid, a 2-wide
			// NPC picks x from 0 to 6, so its footprint reaches column 7 at most.
			if (npcSize.x > 1)
			{
				width -= npcSize.x - 1;
			}
			if (npcSize.y > 1)
			{
				height -= npcSize.y - 1;
			}
			int2 rightUpCorner = new int2(UnityEngine.Random.Range(0, width), UnityEngine.Random.Range(0, height));
			for (int x = rightUpCorner.x; x < rightUpCorner.x + npcSize.x; ++x)
			{
				for (int y = rightUpCorner.y; y < rightUpCorner.y + npcSize.y; ++y)
				{
					if (m_blockedPositions.Contains(new int2(x, y)))
					{
						LogIt.Garth(this, "Cannot find path as destination (" + x + ", " + y + ") is blocked.");
						return null;
					}
				}
			}
			// The path check follows the line of cells between the two footprint origins, and any
			// blocked cell on it rejects the destination.
			var squaresInPath = LineOverlapCheck.GetSquaresInPath(startPosition, rightUpCorner);
			foreach (int2 squarePos in squaresInPath)
			{
				if (squarePos == startPosition)
				{
					continue;
				}
				if (!m_blockedPositions.Contains(squarePos))
				{
					continue;
				}
				return null;
			}
			return rightUpCorner;
		}

		/// <summary>
		/// Add tile positions of currently walking lannodex to list of blocked positions.
		/// </summary>
		/// <param name="blockedPositions"></param>
		/// <param name="npcViewModels"></param>
		private void FillWithOtherLannodexTargetTilePosition(HashSet<int2> blockedPositions,
			IPlacematNpcViewModel[] npcViewModels)
		{
			if (blockedPositions == null)
			{
				return;
			}
			if (npcViewModels == null)
			{
				return;
			}
			foreach (IPlacematNpcViewModel npc in npcViewModels)
			{
				// Target tiles are used rather than current ones, so a new destination cannot
				// overlap the place where another walker will stop.
				if (!npc.IsWalking)
				{
					continue;
				}
				int2 tileSize = MivilinDatabase.Instance.GetTileSize(npc.NpcTypeId);
				for (int x = 0; x < tileSize.x; ++x)
				{
					for (int y = 0; y < tileSize.y; ++y)
					{
						blockedPositions.Add(npc.TargetTilePosition + new int2(x, y));
					}
				}
			}
		}
		#endregion
	}
}
