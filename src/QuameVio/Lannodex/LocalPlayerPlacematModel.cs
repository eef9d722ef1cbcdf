/*
 * Looks up LannodexSaveService.Instance and its playerData on every access, so it follows
 * whichever player data the service holds at that moment. When either is missing, the getters warn
 * and return null, and the setters log an error and drop the value.
 */
namespace QuameVio.Lannodex
{
	/// <summary>
	///     Will allow all access to the Local player's MivilinSaveService's PlayerData, as supplied through the
	///     IPlacematModel interface.
	/// </summary>
	public class LocalPlayerPlacematModel : IPlacematModel
	{
		public LocalPlayerPlacematModel()
		{
		}
		
		/// <summary>
		/// Returns the save data's own array, so changes to its elements go straight into the
		/// player data.
		/// </summary>
		public NpcPlacematData[] Npcs
		{
			get
			{
				if (LannodexSaveService.Instance != null && LannodexSaveService.Instance.playerData != null)
				{
					return LannodexSaveService.Instance.playerData.placematPositions.npcs;
				}
				LogIt.Warn(this, "Cannot find player data to get Npcs.");
				return null;
			}
			set
			{
				LogIt.Garth(this, "Setting Npcs");
				
				if (LannodexSaveService.Instance == null || LannodexSaveService.Instance.playerData == null)
				{
					LogIt.Error(this, "Cannot find a playerData to set Npcs.");
					return;
				}

				LannodexSaveService.Instance.playerData.placematPositions.npcs = value;
			}
		}

		public string LocationId
		{
			get
			{
				if (LannodexSaveService.Instance != null && LannodexSaveService.Instance.playerData != null)
				{
					return LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
				}
				LogIt.Warn(this, "Cannot find playerData to get LocationId.");
				return null;
			}
			set
			{
				if (LannodexSaveService.Instance == null || LannodexSaveService.Instance.playerData == null)
				{
					LogIt.Error(this, "Cannot find a playerData to set LocationId.");
					return;
				}

				LannodexSaveService.Instance.playerData.CurrentCollectionLocationId = value;
			}
		}

		public bool PickUpAndStorageAllowed
		{
			// Always true, unlike CachedPlacematModel, which takes this value from its
			// constructor.
			get { return true; }
		}

		/// <summary>
		/// Returns null without logging when the service is missing.
		/// </summary>
		public LannodexPlayerData PlayerData
		{
			get
			{
				return LannodexSaveService.Instance != null ? LannodexSaveService.Instance.playerData : null;
			}
		}
		
		public string DumpDebugString()
		{
			var returnString = "LocalPlayerPlacematModel\n";
			return returnString;
		}
	}
}
