// One collection location (village, winter...): the level that unlocks it, its background art and its name.
using System;
using UnityEngine;

namespace QuameVio.Lannodex.Collection
{
	[Serializable]
	public struct CollectionLocationData
	{
		[SerializeField] private string m_id;
		[SerializeField] private int m_requiredLevelNumber;
		[SerializeField] private string m_textureFilename;
		[SerializeField] private string m_thumbnailFilename;
		[SerializeField] private string m_nameLocalizationId;

		public string Id
		{
			get { return m_id; }
		}

		/// <summary>
		/// The level number the player must reach (highestLevelCompletedIndex + 1) for the location to unlock.
		/// </summary>
		public int RequiredLevelNumber
		{
			get { return m_requiredLevelNumber; }
		}

		/// <summary>
		/// Filename under Resources/CollectionBackgrounds/.
		/// </summary>
		public string TextureFilename
		{
			get { return m_textureFilename; }
		}

		/// <summary>
		/// Filename under Resources/CollectionBackgrounds_Thumbs/.
		/// </summary>
		public string ThumbnailFilename
		{
			get { return m_thumbnailFilename; }
		}

		public string NameLocalizationId
		{
			get { return m_nameLocalizationId; }
		}
	}
}
