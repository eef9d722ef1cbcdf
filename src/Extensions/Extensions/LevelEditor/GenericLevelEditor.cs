/*
 * Loads level data for a level editor from a Resources path, and gives subclasses a `levelData`
 * shortcut that calls `GetLevelData()` again on every access.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    using QuameVio.BubbleShooter.UI;

    using UnityEngine;
    using UnityEngine.EventSystems;

    public abstract class GenericLevelEditor : LevelEditor
    {
        #region Properties

        protected ILevelData levelData
        {
            get { return GetLevelData(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The path is built by plain concatenation, so `resourcesLoadPath` must already end with
        /// any separator it needs. On a failed load this returns null rather than throwing, and the
        /// method is sealed so no subclass can change it.
        /// </summary>
        protected sealed override ILevelData LoadLevelDataFromFile(string fileNameWithoutExt, string resourcesLoadPath)
        {
            string loadPath = resourcesLoadPath + fileNameWithoutExt;

            ILevelData levelData;
            if (LevelLoader.Instance.TryLoadFromResourcesPath(loadPath, out levelData))
            {
                return levelData;
            }

            return null;
        }
        #endregion
    }
}
