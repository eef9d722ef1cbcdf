// Keeps each user's player data in a file under Application.persistentDataPath: a SaveEntry {version, playerDataString}
// whose playerDataString is the data serialized with Json.NET. A user with no file there gets the default save shipped
// with the game under StreamingAssets at the same relative path, if there is one.
using System.IO;
using FullInspector;
using UnityEngine;

namespace QuameVio.MultiData {
    public class LocalSaver<T> : ILocalSaver<T> where T : class, IPlayerData {
        private const string saveDataFolder = "SaveData";

        /// The save file's path relative to the persistent data (or StreamingAssets) folder.
        private static string GetSaveDataPath(string userId) {
            return Path.Combine(saveDataFolder, userId + ".json");
        }

        private static string GetLocalPath(string userId) {
            return Path.Combine(Application.persistentDataPath, GetSaveDataPath(userId));
        }

        public bool HasSaveData(string userId) {
            return File.Exists(GetLocalPath(userId));
        }

        public T Load(string userId) {
            string path = GetLocalPath(userId);
            if (!File.Exists(path)) {
                path = Path.Combine(Application.streamingAssetsPath, GetSaveDataPath(userId));
                if (!File.Exists(path)) {
                    return null;
                }
            }

            try {
                SaveEntry saveEntry = SerializationHelpers.DeserializeFromContent<SaveEntry, JsonNetSerializer>(File.ReadAllText(path));
                if (saveEntry == null || string.IsNullOrEmpty(saveEntry.playerDataString)) {
                    LogIt.Error(this, "No player data in " + path);
                    return null;
                }

                return SerializationHelpers.DeserializeFromContent<T, JsonNetSerializer>(saveEntry.playerDataString);
            } catch (System.Exception e) {
                LogIt.Error(this, "Cannot load " + path + ". Received " + e + ": " + e.Message);
                return null;
            }
        }

        public void Save(string userId, T data) {
            var saveEntry = new SaveEntry {
                version = data.version,
                playerDataString = SerializationHelpers.SerializeToContent<T, JsonNetSerializer>(data)
            };

            string path = GetLocalPath(userId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, SerializationHelpers.SerializeToContent<SaveEntry, JsonNetSerializer>(saveEntry));
        }
    }
}
