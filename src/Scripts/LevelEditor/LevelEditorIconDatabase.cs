// The level editor's icons by key: what an ink slot shows for the paintable it holds.
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {

	public class LevelEditorIconDatabase : ScriptableObject {

		[SerializeField]
		private IconData[] m_icons;

		/// <summary>
		/// Built lazily on the first GetIcon call from m_icons. Once it exists, later edits to
		/// m_icons are not seen.
		/// </summary>
		private Dictionary<string, Sprite> m_iconDictionary;


		public Sprite GetIcon (string iconKey) {
			if (m_iconDictionary == null) {
				m_iconDictionary = new Dictionary<string, Sprite> ();
				if (m_icons != null) {
					foreach (var iconData in m_icons) {
						// Entries with an empty id are skipped, and a repeated id keeps the last
						// sprite.
						if (!string.IsNullOrEmpty (iconData.id)) {
							m_iconDictionary[iconData.id] = iconData.icon;
						}
					}
				}
			}

			Sprite icon;
			// A null, empty or unknown key logs a warning and returns null.
			if (string.IsNullOrEmpty (iconKey) || !m_iconDictionary.TryGetValue (iconKey, out icon)) {
				LogIt.Warn (this, "No icon for " + iconKey);
				return null;
			}
			return icon;
		}
	}
}
