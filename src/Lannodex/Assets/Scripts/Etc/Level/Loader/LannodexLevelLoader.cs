/*
 * Turns level files, text assets, byte arrays and strings into level data by trying several
 * encodings in turn, and turns level data back into bytes. The binary path decrypts, unzips and
 * deserializes JSON, and falls back to unzipping the raw bytes when decryption throws. The string
 * path tries decrypting before parsing as plain JSON. File and asset entry points funnel into
 * these two paths, and TryToBytes runs the binary path in reverse. Saving is not supported here
 * and only logs an error.
 */
using System;
using System.IO;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;
using FullInspector;

namespace QuameVio.BubbleShooter {
    public class LannodexLevelLoader : BaseLevelLoader {
        public override string DataPath { get { return "/Lannodex/Resources/LannodexLevelData/"; } }

        public override string FileExtension { get { return ".bytes"; } }

        /// <summary>
        /// The filename goes through CorrectFileExtension and the download manager's local path
        /// lookup, then all checks and decoding are left to TryLoadFromAbsolutePath.
        /// </summary>
        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData) {
            LogIt.Garth(this, "TryLoadFromDownloadManager(" + filename + ", out ILevelData)");

            filename = CorrectFileExtension(filename);
            LogIt.Garth(this, "TryLoadFromDownloadManager filename corrected to " + filename);

            var path = DownloadManager.Instance.GetLocalPath(filename);

            return TryLoadFromAbsolutePath(path, out levelData);
        }

        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData) {
            // A null, empty or missing path fails at once, with a warning rather than an error,
            // and sets levelData to null.
            if (string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath)) {
                LogIt.Warn("LevelLoader", "Could not find a downloaded file for " + absolutePath);
                levelData = null;
                return false;
            }

            // A .txt file is first read as text, tried as an encrypted string and then as plain
            // JSON; if both fail it is not rejected but falls through to the binary attempt below
            // on the same file.
            if (absolutePath.EndsWith(".txt") && File.Exists(absolutePath)) {
                var levelString = File.ReadAllText(absolutePath);
                if (!string.IsNullOrEmpty(levelString) && TryLoadFromString(levelString, out levelData)) {
                    return true;
                }
            }

            // Any other extension, or a .txt file whose text did not parse, is read as raw bytes
            // and decoded by TryLoad(byte[]).
            if (File.Exists(absolutePath)) {
                var levelBinary = File.ReadAllBytes(absolutePath);
                return TryLoad(levelBinary, out levelData);
            }

            // Reached only when the file no longer exists at this second check, after passing the
            // first one.
            LogIt.Error(this, "Could not load absolutePath " + absolutePath);
            levelData = null;
            return false;
        }

        public override string ResourcesPath {
            get {
                return "LannodexLevelData/";
            }
        }

        /// <summary>
        /// Writes nothing in this loader; every call only logs an error.
        /// </summary>
        public override void Save(string filenameWithoutExtension, ILevelData levelData) {
            LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
        }

        /// <summary>
        /// The asset's bytes go through the binary decoder first; only if that fails is the asset's
        /// text tried as an encrypted string and then as plain JSON.
        /// </summary>
        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel) {
            if (levelTextAsset == null) {
                LogIt.Error(this, "Cannot load a null levelTextAsset");
                wheelLevel = null;
                return false;
            }

            if (levelTextAsset.bytes != null && TryLoad(levelTextAsset.bytes, out wheelLevel)) {
                LogIt.Garth(this, "success: TryLoad(levelTextAsset.bytes, out wheelLevel)");
                return true;
            }

            var levelString = levelTextAsset.text;
            return TryLoadFromString(levelString, out wheelLevel);
        }

        /// <summary>
        /// Bytes are expected to be encrypted zipped JSON, or zipped JSON without encryption; null
        /// or zero-length input fails before any decoding.
        /// </summary>
        public override bool TryLoad(byte[] binary, out ILevelData levelData) {
            if (binary == null || binary.Length <= 0) {
                LogIt.Error("LocalLevelLoader", "null or empty binary byte array");
                levelData = null;
                return false;
            }

            byte[] decryptedByteArray = null;

            // An exception from decryption is logged and leaves decryptedByteArray null, so the
            // raw bytes are then unzipped as unencrypted data. A decryption that returns null or
            // an empty array instead ends the load with false and no fallback.
            try {
                var decrypted = Encryption.Decrypt(binary);
                if (decrypted == null || decrypted.Length <= 0) {
                    LogIt.Error("LocalLevelLoader", "null or empty byte array");
                    levelData = null;
                    return false;
                }

                decryptedByteArray = decrypted;
            } catch (Exception e) {
                LogIt.Error("LocalLevelLoader", "TryLoadFromByteArray received e " + e + ": " + e.Message);
            }

            string levelStringDecoded;

            // Fallback for input that could not be decrypted: an exception while unzipping the raw
            // bytes is caught and turned into false.
            if (decryptedByteArray == null) {
                try {
                    levelStringDecoded = StringCompression.Unzip(binary);
                } catch (Exception e) {
                    LogIt.Error("LocalLevelLoader", "Error decompressing. Received " + e + ": " + e.Message);
                    levelData = null;
                    return false;
                }
            } else {
                // This call is outside any try block, so an exception from unzipping decrypted
                // bytes reaches the caller instead of returning false.
                levelStringDecoded = StringCompression.Unzip(decryptedByteArray);
            }

            // A decompressed result that is null or empty counts as a failure.
            if (string.IsNullOrEmpty(levelStringDecoded)) {
                LogIt.Error("LocalLevelLoader", "Error uncompressing");
                levelData = null;
                return false;
            }

            return TryLoadFromDecryptedString(levelStringDecoded, out levelData);
        }

        /// <summary>
        /// Reverse of TryLoad(byte[]): the level is serialized to JSON, zipped, then encrypted, so
        /// its output decodes through the decrypt-then-unzip branch. Any exception yields false and
        /// null bytes.
        /// </summary>
        public override bool TryToBytes(ILevelData level, out byte[] bytes) {
            try {
                var mivilinLevel = level as QuameVio.Lannodex.LannodexLevelData;
                var levelString = SerializationHelpers.SerializeToContent<QuameVio.Lannodex.LannodexLevelData, JsonNetSerializer>(mivilinLevel);
                var compressedBytes = StringCompression.Zip(levelString);
                bytes = Encryption.Encrypt(compressedBytes);
                return true;
            } catch (Exception e) {
                LogIt.Error(this, "TryToBytes received " + e + ": " + e.Message);
                bytes = null;
                return false;
            }
        }

        #region helper file stuff
        /// <summary>
        /// Only logs an error and writes nothing, whatever the arguments.
        /// </summary>
        private static void OldStaticSave<T>(string fileNameWithExt, T levelData, string saveDirectoryPath, bool encrypted = true, bool compress = true) {
            LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
        }

        /// <summary>
        /// Expects plain JSON; a deserialization exception is logged and returned as false with
        /// null levelData.
        /// </summary>
        private static bool TryLoadFromDecryptedString(string json, out ILevelData levelData) {
            try {
                levelData = SerializationHelpers.DeserializeFromContent<QuameVio.Lannodex.LannodexLevelData, JsonNetSerializer>(json);
                return true;
            } catch (Exception e) {
                LogIt.Error("LocalLevelLoader", "Received " + e + ": " + e.Message);
                levelData = null;
                return false;
            }
        }

        /// <summary>
        /// A decryption exception is logged only as a warning, because TryLoadFromString goes on to
        /// try the same text as plain JSON.
        /// </summary>
        private static bool TryLoadFromEncryptedString(string encryptedJson, out ILevelData levelData) {
            levelData = null;

            if (string.IsNullOrEmpty(encryptedJson)) {
                return false;
            }

            string json;
            try {
                json = Encryption.Decrypt(encryptedJson);
            } catch (Exception e) {
                LogIt.Warn("LocalLevelLoader", "decryption attempt received " + e + ": " + e.Message +
                    ", encryptedJson.Length: " + encryptedJson.Length +
                    ", encryptedJson: " + encryptedJson);
                return false;
            }

            return TryLoadFromDecryptedString(json, out levelData);
        }
        #endregion

        /// <summary>
        /// Order matters: the encrypted form is tried first, then plain JSON. If both fail, the
        /// full string is logged and levelData is null.
        /// </summary>
        private bool TryLoadFromString(string levelString, out ILevelData levelData) {
            if (string.IsNullOrEmpty(levelString)) {
                LogIt.Error(this, "Cannot TryLoadFromString a null or empty levelString.");
                levelData = null;
                return false;
            }

            if (TryLoadFromEncryptedString(levelString, out levelData)) {
                return true;
            }

            if (TryLoadFromDecryptedString(levelString, out levelData)) {
                return true;
            }

            LogIt.Error("LocalLevelLoader", "Unable to process levelString.\n" + levelString);
            levelData = null;
            return false;
        }
    }
}
