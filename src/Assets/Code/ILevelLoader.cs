using UnityEngine;

namespace QuameVio.BubbleShooter
{
    // Reads (and writes) levels in one file format, from Resources, from the download manager's files or from a path.
    public interface ILevelLoader
    {
        string DataPath { get; }

        string ResourcesPath { get; }

        string FileExtension { get; }

        bool TryLoadFromResources(string filename, out ILevelData levelData);

        bool TryLoadFromResourcesPath(string resourcesPath, out ILevelData levelData);

        bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);

        bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData);

        bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData);

        bool TryLoad(byte[] bytes, out ILevelData levelData);

        bool TryToBytes(ILevelData levelData, out byte[] bytes);

        void Save(string filenameWithoutExtension, ILevelData levelData);
    }
}
