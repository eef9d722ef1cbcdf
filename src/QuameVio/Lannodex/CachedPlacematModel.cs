/*
 * Wraps one LannodexPlayerData. Every getter reads it live, so later changes to that object show
 * through, and the setters write straight back into it. PickUpAndStorageAllowed is fixed at
 * construction.
 */
namespace QuameVio.Lannodex
{
	/// <summary>
	///     Expect this to be used to save changes to player data, so placement of Npcs
	///     can be saved and maintained between sessions.
	/// </summary>
	public class CachedPlacematModel : IPlacematModel
	{
		/// <summary>
		/// pData must not be null, because pData.placematPositions is read directly. PlayerData is
		/// set first so that the Npcs and LocationId setters can find it.
		/// </summary>
		public CachedPlacematModel(LannodexPlayerData pData, bool allowPickingUpAndStoring)
		{
			PlayerData = pData;
			Npcs = pData.placematPositions.npcs;
			LocationId = pData.CurrentCollectionLocationId;
			PickUpAndStorageAllowed = allowPickingUpAndStoring;
		}

		public NpcPlacematData[] Npcs
		{
			get
			{
				return PlayerData != null ? PlayerData.placematPositions.npcs : null;
			}
			set
			{
				if (PlayerData == null)
				{
					LogIt.Error(this, "Cannot set Npcs on a null PlayerData.");
					return;
				}
				
				PlayerData.placematPositions.npcs = value;
			}
		}

		public string LocationId
		{
			get
			{
				return PlayerData != null ? PlayerData.CurrentCollectionLocationId : null;
			}
			set
			{
				if (PlayerData == null)
				{
					LogIt.Error(this, "Cannot set LocationId on a null PlayerData");
					return;
				}
				
				PlayerData.CurrentCollectionLocationId = value;
			}
		}

		public LannodexPlayerData PlayerData { get; private set; }

		public bool PickUpAndStorageAllowed { get; private set; }
		
		/// <summary>
		/// Reports only the type name.
		/// </summary>
		public string DumpDebugString()
		{
			var returnString = "CachedPlacematModel\n";
			return returnString;
		}
	}
}
