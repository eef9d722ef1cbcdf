/*
 * Resolves icon sprites by string id from a serialized list. Ids not in the list are loaded from
 * the Resources folder MissionItemSprites and cached. The dictionary is built once on the first
 * GetIcon call. The booster overloads turn a booster into an id through its enum name or an
 * override string.
 */
namespace QuameVio.Lannodex
{
    using System.Collections.Generic;
    using UnityEngine;

    public class IconDatabase : ScriptableObjectIconDatabase
    {
        [SerializeField]
        private IconData[] icons;

        private Dictionary<string, Sprite> m_iconDictionary = null;

        public override Sprite GetIcon(string iconId)
        {
            this.Init();
            if (string.IsNullOrEmpty(iconId))
            {
                LogIt.Error("IconDatabase", "Cannot GetIcon of a null or empty iconId");
                return null;
            }

            Sprite sprite;
            if (m_iconDictionary.TryGetValue(iconId, out sprite))
            {
                return sprite;
            }

            // A hit is cached, so the load and warning happen once per id. Misses are not cached,
            // so each failed lookup tries Resources again.
            sprite = Resources.Load<Sprite>("MissionItemSprites/" + iconId);
            if (sprite != null)
            {
                LogIt.Warn("Getting icon " + iconId + " from resources!");
                m_iconDictionary[iconId] = sprite;
                return sprite;
            }

            LogIt.Warn("Could not GetIcon(" + iconId + ")");

            return null;
        }

        public Sprite GetIcon(BoosterType booster)
        {
            return GetIcon(booster.ToString());
        }

        public Sprite GetIcon(BoosterTouple booster)
        {
            // A non-empty iconOverride takes priority over the booster's enum name.
            return string.IsNullOrEmpty(booster.iconOverride) ? GetIcon(booster.booster.ToString()) : GetIcon(booster.iconOverride.ToString());
        }

        private void Init()
        {
            if (m_iconDictionary != null)
            {
                return;
            }

            // The dictionary is created before the empty check, so an empty icon list still counts
            // as initialized and later calls go straight to the Resources fallback.
            m_iconDictionary = new Dictionary<string, Sprite>();
            if (icons == null || icons.Length <= 0)
            {
                LogIt.Error("IconDatabase", "Received a null or empty icons");
                return;
            }

            for (int i = 0; i < icons.Length; i++)
            {
                if (string.IsNullOrEmpty(icons[i].id))
                {
                    LogIt.Error("IconDatabase", "Encountered a null or empty id.");
                    continue;
                }

                // With duplicate ids, the last entry wins.
                m_iconDictionary[icons[i].id] = icons[i].icon;
            }
        }
    }
}
