/*
 * Composite level loader, shared as a single instance, that tries three format implementations in
 * registration order. Each load and byte conversion returns at the first implementation that
 * reports success. An exception from one implementation is logged and the next is tried, and if
 * none succeeds the out value is null and the result false. Save instead writes through every
 * implementation, while the path and extension properties come from the first implementation only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class LevelLoader : BaseLevelLoader
	{
		/// <summary>
		/// The private constructor means every caller shares this one instance and its
		/// implementation list.
		/// </summary>
		public static readonly ILevelLoader Instance = new LevelLoader();

		private readonly List<ILevelLoader> m_implementations = new List<ILevelLoader>();

		/// <summary>
		/// This order is the probe order for every Try method. It also makes FlatBuffersLoader the
		/// source of DataPath, ResourcesPath and FileExtension.
		/// </summary>
		private LevelLoader()
		{
			m_implementations.Add(new FlatBuffersLoader());
			m_implementations.Add(new LannodexLevelLoader());
			m_implementations.Add(new LannodexTextLevelLoader());
		}

		public override bool TryLoadFromResources(string filename, out ILevelData levelData)
		{
			foreach (var levelLoader in m_implementations)
			{
				try
				{
					// An implementation that returns false or throws may have assigned levelData,
					// so the value is reset to null below before returning false.
					if (levelLoader.TryLoadFromResources(filename, out levelData))
					{
						return true;
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryLoadFromResources");
				}
				
			}

			// Reached only when every implementation returned false or threw.
			levelData = null;
			return false;
		}

		public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
		{
			foreach (var levelLoader in m_implementations)
			{
				try
				{
					if (levelLoader.TryLoadFromDownloadManager(filename, out levelData))
					{
						return true;
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryLoadFromDownloadManager");
				}
				
			}

			levelData = null;
			return false;
		}

		public override void Save(string filenameWithoutExtension, ILevelData levelData)
		{
			if (m_implementations == null || m_implementations.Count <= 0)
			{
				LogIt.Error(this, "No Implementations.");
				return;
			}

			// Each implementation saves the level in its own format. One failing is logged and
			// does not stop the others.
			foreach (var implementation in m_implementations)
			{
				try
				{
					implementation.Save(filenameWithoutExtension, levelData);
				}
				catch
				{
					LogIt.Error(this, "Exception in Save");
				}
			}
		}

		public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
		{
			foreach (var levelLoader in m_implementations)
			{
				try
				{
					if (levelLoader.TryLoadFromAbsolutePath(absolutePath, out levelData))
					{
						return true;
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryLoadFromAbsolutePath");
				}
				
			}

			levelData = null;
			return false;
		}

		public override bool TryToBytes(ILevelData level, out byte[] bytes)
		{
			for (var i = 0; i < m_implementations.Count; i++)
			{
				try
				{
					if (m_implementations[i].TryToBytes(level, out bytes))
					{
						// A true result is accepted only with more than four bytes. For example, a
						// 4-byte or null array is logged and the next implementation is tried.
						if (bytes != null && bytes.Length > 4)
						{
							return true;
						}
						
						LogIt.Error(this, "Received a null bytes from Implementations[" + i + "] "+m_implementations[i]);
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryToBytes");
				}
				
			}

			bytes = null;
			return false;
		}

		public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
		{
			foreach (var levelLoader in m_implementations)
			{
				// Logs each loader as it is attempted, which shows how far the chain got before a
				// success.
				LogIt.Garth(this, "TryLoad using loader "+levelLoader);
				try
				{
					if (levelLoader.TryLoad(levelTextAsset, out wheelLevel))
					{
						return true;
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryLoad(TextAsset)");
				}
				
			}

			wheelLevel = null;
			return false;
		}

		public override bool TryLoad(byte[] bytes, out ILevelData wheelLevel)
		{
			foreach (var levelLoader in m_implementations)
			{
				try
				{
					if (levelLoader.TryLoad(bytes, out wheelLevel))
					{
						return true;
					}
				}
				catch
				{
					LogIt.Error(this, "Exception on TryLoad(byte[])");
				}
				
			}

			wheelLevel = null;
			return false;
		}

		public override string DataPath
		{
			get
			{
				// Always the first registered implementation, so this path is FlatBuffersLoader's
				// even when another implementation read the file.
				if (m_implementations.Count > 0)
				{
					return m_implementations[0].DataPath;
				}
				LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
				return null;
			}
		}

		public override string ResourcesPath
		{
			get
			{
				if (m_implementations.Count > 0)
				{
					return m_implementations[0].ResourcesPath;
				}
				LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
				return null;
			}
		}

		public override string FileExtension
		{
			get
			{
				if (m_implementations.Count > 0)
				{
					return m_implementations[0].FileExtension;
				}
				LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
				return null;
			}
		}
	}
}
