using UnityEngine;

namespace QuameVio.BubbleShooter
{
    // What every level loader shares: a level in Resources is the TextAsset at ResourcesPath + its name.
    public abstract class BaseLevelLoader : ILevelLoader
    {
        public abstract string DataPath { get; }

        public abstract string ResourcesPath { get; }

        public abstract string FileExtension { get; }

        public virtual bool TryLoadFromResources(string filename, out ILevelData levelData)
        {
            return TryLoadFromResourcesPath(ResourcesPath + filename, out levelData);
        }

        public virtual bool TryLoadFromResourcesPath(string resourcesPath, out ILevelData levelData)
        {
            TextAsset levelTextAsset = Resources.Load<TextAsset>(resourcesPath);
            return TryLoad(levelTextAsset, out levelData);
        }

        public abstract bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);

        public abstract bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData);

        public abstract bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData);

        public abstract bool TryLoad(byte[] bytes, out ILevelData levelData);

        public abstract bool TryToBytes(ILevelData levelData, out byte[] bytes);

        public abstract void Save(string filenameWithoutExtension, ILevelData levelData);

        // The file name with this loader's extension. A name is only taken to have it when it ends with it,
        // so a versioned name such as "level_5_1.2" still gets it.
        protected string CorrectFileExtension(string filename)
        {
            if (filename.EndsWith(FileExtension))
            {
                return filename;
            }
            return filename + FileExtension;
        }
    }
}
