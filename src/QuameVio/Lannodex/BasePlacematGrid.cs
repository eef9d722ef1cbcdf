/*
 * Maps between positions under the npcs parent transform and integer cell indexes on a grid
 * centred on that transform's local origin, and finds free cells for tiles that can be several
 * cells wide. A tile is addressed by its bottom-left cell. GetBorder gives the lowest local
 * coordinate a tile may sit at, and both conversion directions use it. FillBlockedTilePositions
 * builds the set of occupied cells that GetNearestVacantTilePosition searches.
 */
namespace QuameVio.Lannodex
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	///     Represents a positioning grid for a Placemat that Npcs can sit on.
	/// </summary>
	public class BasePlacematGrid : MonoBehaviour
	{
		/// <summary>
		/// The grid uses this transform's local space as its frame, with the grid centre at its
		/// origin.
		/// </summary>
		[SerializeField]
		private Transform m_npcsParent;

		/// <summary>
		/// The highest valid bottom-left index for a tile is gridSize minus tileSize on each axis.
		/// </summary>
		[SerializeField]
		private int2 m_gridSize = new int2(40, 28);

		[SerializeField]
		private Vector2 m_gridUnitSize = new Vector2(0.5f, 0.5f);

		public int2 GridSize
		{
			get
			{
				return m_gridSize;
			}
		}

		public Vector2 GridUnitSize
		{
			get
			{
				return m_gridUnitSize;
			}
		}

		public Transform NpcParentTransform
		{
			get
			{
				return m_npcsParent;
			}
		}

		/// <summary>
		///     Returns a border for keeping a tile fully on the grid.
		/// </summary>
		private Vector2 GetBorder(int2 tileSize)
		{
			// Example: 40 cells, 0.5 units per cell and a 2-cell tile give (40 - 2) * -0.5 * 0.5 =
			// -9.5, so positions are kept within -9.5 to 9.5.
			Vector2 border = Vector2.zero;
			border.x = (m_gridSize.x - tileSize.x) * -0.5f * m_gridUnitSize.x;
			border.y = (m_gridSize.y - tileSize.y) * -0.5f * m_gridUnitSize.y;

			return border;
		}
		
		/// <summary>
		/// The local position is clamped first, so the index always lies between zero and gridSize
		/// minus tileSize.
		/// </summary>
		public int2 GetTilePosition(Vector2 worldPosition, int2 tileSize)
		{
			// Convert to local pos since world pos may not have the origin at the parent's origin
			var localPosition = m_npcsParent.InverseTransformPointUnscaled(worldPosition);
			var border = GetBorder(tileSize);
			
			// Clamp the local position so it lies within the panel
			localPosition.x = Mathf.Clamp(localPosition.x, border.x, -border.x);
			localPosition.y = Mathf.Clamp(localPosition.y, border.y, -border.y);

			// With the example above, local x 0.3 gives (0.3 + 9.5) / 0.5 = 19.6, which floors to
			// 19.
			var fractionalIndex = new Vector2
			{
				x = (localPosition.x - border.x) / m_gridUnitSize.x,
				y = (localPosition.y - border.y) / m_gridUnitSize.y,
			};

			int2 indexPosition;
			
			indexPosition.x = Mathf.FloorToInt(fractionalIndex.x);
			indexPosition.y = Mathf.FloorToInt(fractionalIndex.y);
			
			if (indexPosition.x > GridSize.x - tileSize.x)
			{
				indexPosition.x = GridSize.x - tileSize.x;
			}

			if (indexPosition.y > GridSize.y - tileSize.y)
			{
				indexPosition.y = GridSize.y - tileSize.y;
			}
			
			return indexPosition;
		}

		/// <summary>
		/// Tries the positions from testPosition.GetSpiralIndex for 0, 1, 2 and so on. Returns the
		/// first one where the whole tile fits on the grid and none of its cells is blocked, or
		/// null if none does.
		/// </summary>
		public static int2? GetNearestVacantTilePosition(int2 testPosition, int2 tileSize, int2 gridSize, HashSet<int2> blockedPositions)
		{
			// For a 40x28 grid and test (10, 5): xDif = 30, yDif = 23 and maxDif = 30, which gives
			// 61 * 61 = 3721 steps below; off-grid candidates still use up a step.
			var xDif = gridSize.x - testPosition.x;
			xDif = Mathf.Max(xDif, testPosition.x);
			var yDif = gridSize.y - testPosition.y;
			yDif = Mathf.Max(yDif, testPosition.y);
			var maxDif = Mathf.Max(xDif, yDif);

			var maxIteration = Mathf.Clamp((2 * maxDif + 1) * (2 * maxDif + 1), 0, int.MaxValue);
			for (var index = 0; index < maxIteration; index++)
			{
				var positionOnSpiral = testPosition.GetSpiralIndex(index);

				if (positionOnSpiral.x < 0 || positionOnSpiral.x > gridSize.x - tileSize.x || positionOnSpiral.y < 0 || positionOnSpiral.y > gridSize.y - tileSize.y)
				{
					continue;
				}

				var isAlreadyBlocked = false;
				for (var x = 0; x < tileSize.x; x++)
				{
					for (var y = 0; y < tileSize.y; y++)
					{
						if (blockedPositions.Contains(positionOnSpiral + new int2(x, y)))
						{
							isAlreadyBlocked = true;
							break;
						}
					}
					
					if (isAlreadyBlocked)
					{
						break;
					}
				}

				if (!isAlreadyBlocked)
				{
					return positionOnSpiral;
				}
			}

			LogIt.Garth("BasePlacematGrid", "Found nothing on the spiral!");
			return null;
		}

		/// <summary>
		/// Clears and reuses the caller's set, creates one when it is null, and leaves it empty
		/// when the model or its Npcs is null.
		/// </summary>
		public static void FillBlockedTilePositions(ref HashSet<int2> hashSet, IPlacematModel model, string ignoreThisUniqueNpcId = null)
		{
			if (hashSet == null)
			{
				hashSet = new HashSet<int2>();
			}
			else
			{
				hashSet.Clear();
			}
			
			if (model == null || model.Npcs == null)
			{
				return;
			}

			var currentLocation = model.LocationId;
			// A missing location only logs an error; the filter below then lets npcs from every
			// location block cells.
			if (string.IsNullOrEmpty(currentLocation))
			{
				LogIt.Error("BasePlacematGrid", "missing currentLocationId");
			}
			
			for (var npcIndex = 0; npcIndex < model.Npcs.Length; npcIndex++)
			{
				var npcData = model.Npcs[npcIndex];
				
				// Only npcs in the current location block tiles
				if (!string.IsNullOrEmpty(currentLocation) && npcData.location != currentLocation)
				{
					continue;
				}

				// Leaves out the cells of the one npc named by ignoreThisUniqueNpcId.
				if (!string.IsNullOrEmpty(ignoreThisUniqueNpcId) && npcData.uniqueNpcId == ignoreThisUniqueNpcId)
				{
					continue;
				}

				var npcTypeKey = npcData.npcId;
				if (string.IsNullOrEmpty(npcTypeKey))
				{
					LogIt.Error("BasePlacematGrid", "Unexpected missing npcType.");
					continue;
				}
				
				MivilinData mivilinData;

				if (!MivilinDatabase.Instance.TryGetData(npcTypeKey, out mivilinData))
				{
					LogIt.Error("BasePlacematGrid", "Could not find MivilinData for " + npcTypeKey);
					continue;
				}

				// A 2x2 npc at (3, 4) blocks (3,4), (3,5), (4,4) and (4,5); cells shared by
				// overlapping npcs are stored once.
				for (var tileOffsetX = 0; tileOffsetX < mivilinData.tileSize.x; tileOffsetX++)
				{
					for (var tileOffsetY = 0; tileOffsetY < mivilinData.tileSize.y; tileOffsetY++)
					{
						var offset = new int2(tileOffsetX, tileOffsetY);
						var indexPosition = npcData.tilePosition + offset;
						hashSet.Add(indexPosition);	
					}
				}
			}
		}

		[System.Obsolete("I made too many tilePosition to world/local position functions. Get's get rid of all the ones that do not take a tileSize.")]
		public Vector2 GetLocalPositionFromBottomLeftTilePosition(int2 bottomLeftTilePosition)
		{
			var worldPosition = GetBottomLeftAnchoredTileWorldPosition(bottomLeftTilePosition);
			Vector2 localPosition = m_npcsParent.InverseTransformPoint(worldPosition);
			return localPosition;
		}

		public Vector2 GetLocalCenterPositionFromTilePosition(int2 tilePosition, int2 tileSize)
		{
			var worldPosition = GetWorldCenterPosition(tilePosition, tileSize);
			Vector2 localPosition = m_npcsParent.InverseTransformPoint(worldPosition);
			return localPosition;
		}

		public int2 GetTilePositionFromLocalPosition(Vector2 localPosition, int2 size)
		{
			var worldPosition = m_npcsParent.TransformPoint(localPosition);
			var tilePosition = GetTilePosition(worldPosition, size);
			return tilePosition;
		}
		
		/// <summary>
		/// Always treats the tile as one cell. Indexes above the last cell are pulled back to it,
		/// while negative ones are not clamped.
		/// </summary>
		public Vector2 GetBottomLeftAnchoredTileWorldPosition(int2 tilePos)
		{
			var tileSize = new int2(1);
			var border = GetBorder(tileSize);

			if (tilePos.x > m_gridSize.x - tileSize.x)
			{
				tilePos.x = m_gridSize.x - tileSize.x;
			}

			if (tilePos.y > m_gridSize.y - tileSize.y)
			{
				tilePos.y = m_gridSize.y - tileSize.y;
			}
			
			// Find local position from grid index
			var localPosition = Vector2.zero;
			// With 40 cells at 0.5 units the border is -9.75, so index 0 gives -9.75 + 0.25 =
			// -9.5.
			localPosition.x = border.x + (tilePos.x + 0.5f) * m_gridUnitSize.x;
			localPosition.y = border.y + (tilePos.y + 0.5f) * m_gridUnitSize.y;
			
			// Convert local position to world coordinates
			var worldPosition = m_npcsParent.TransformPointUnscaled(localPosition);
			
			return worldPosition;
		}

		/// <summary>
		/// Works like the single-cell version, but the border comes from tileSize: with tileSize 2,
		/// index 0 gives -9.5 + 0.25 = -9.25.
		/// </summary>
		public Vector2 GetWorldCenterPosition(int2 tilePos, int2 tileSize)
		{
			var border = GetBorder(tileSize);

			if (tilePos.x > m_gridSize.x - tileSize.x)
			{
				tilePos.x = m_gridSize.x - tileSize.x;
			}

			if (tilePos.y > m_gridSize.y - tileSize.y)
			{
				tilePos.y = m_gridSize.y - tileSize.y;
			}
			
			// Find local position from grid index
			var localCenterPosition = Vector2.zero;
			localCenterPosition.x = border.x + (tilePos.x + 0.5f) * m_gridUnitSize.x;
			localCenterPosition.y = border.y + (tilePos.y + 0.5f) * m_gridUnitSize.y;
			
			// Convert local position to world coordinates
			var worldPosition = m_npcsParent.TransformPointUnscaled(localCenterPosition);

			return worldPosition;
		}
	}
}
