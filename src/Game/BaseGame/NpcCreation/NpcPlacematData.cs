using System;
using System.Text;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[Serializable]
	public struct NpcPlacematData : IEquatable<NpcPlacematData>
	{
		#region Serialized Fields
		public string uniqueNpcId;
		
		public string npcId;
		[Obsolete("This is only needed when updating from a 1.10 or earlier build. TilePosition now saves positions between sessions instead. Placemat local position session data is now stored at PlacematViewModel.")]
		public Vector2 matPosition;
		
		public int2 tilePosition;
		
		public int CoinsInBag;
		
		public bool HasCoinBag;

		public string location;
		#endregion

		#region Constructors
		public NpcPlacematData(string uniqueNpcId, string npcId, string location, int2 tilePosition) : this(npcId)
		{
			this.uniqueNpcId = uniqueNpcId;
			this.npcId = npcId;
			this.tilePosition = tilePosition;
			this.location = location;
		}

		private NpcPlacematData(string npcId) : this()
		{
			this.npcId = npcId;
			location = "villageLocation";
		}
		#endregion

		#region IEquatable
		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// Used for deep match resulting in the equality to false
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.</param>
		public bool Equals(NpcPlacematData other)
		{
			return
				tilePosition == other.tilePosition && //primitive
				uniqueNpcId == other.uniqueNpcId && //reference
				npcId == other.npcId && //reference
				CoinsInBag == other.CoinsInBag && //primitive
                    HasCoinBag == other.HasCoinBag && //primitive
				location == other.location; //reference
		}

		public override int GetHashCode()
		{
			return uniqueNpcId.GetHashCode();
		}

		#endregion

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("NpcID:").Append(npcId);
			sb.Append(", Unique ID:").Append(uniqueNpcId);
			sb.Append(", Location:").Append(location);
			return sb.ToString();
		}

		#region Builder
		public NpcPlacematData SetTilePosition(int2 int2)
		{
			NpcPlacematData t = this;
			t.tilePosition = int2;
			return t;
		}
		#endregion

	}
}
