/*
 * Converts bubble-shooter level data between the ILevelData model and a FlatBuffers binary blob.
 * Loading resolves a file name or path, reads the whole file, and wraps the root LevelData table
 * in a FlatLevelData; each failure returns false with null output. Saving goes through TryToBytes,
 * which creates every string, vector and sub-table first, because a FlatBufferBuilder cannot
 * create one object while a table is open. Only then does it open and fill the LevelData table.
 * Each bubble's loosely typed dictionary is turned into one BubbleData table, key by key, and the
 * vector helpers write their elements from last to first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using LogItExtensions;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// FlatBuffers-backed level loader; it holds no fields, so every call works only on its
    /// arguments and a fresh builder.
    /// </summary>
    public class FlatBuffersLoader : BaseLevelLoader
    {
        /// <summary>
        /// Writes nothing: it logs the file name and then an error on every call, whether or not
        /// levelData is null.
        /// </summary>
        public override void Save(string filename, ILevelData levelData)
        {
            Garth.LogFormat(this, "Saving filename {0}", filename);
            // A null levelData is only logged here; execution falls through to the same final
            // error either way.
            if (levelData == null)
            {
                Error.LogFormat(this, "levelData for {0} is null", filename);
            }

            Error.Log(this, "Only supported in the Editor");
        }

        /// <summary>
        /// CorrectFileExtension adjusts the name, and the download manager maps it to a local path.
        /// Loading then goes through TryLoadFromAbsolutePath, so a null, empty or missing path
        /// comes back as false rather than an exception.
        /// </summary>
        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            string correctedFilename = CorrectFileExtension(filename);
            string localPath = DownloadManager.Instance.GetLocalPath(correctedFilename);
            Garth.LogFormat(this, "TryLoadFromDownloadManager({0}, out ILevelData) has correctedFilename {1} and localPath {2}", filename, correctedFilename, localPath);

            return TryLoadFromAbsolutePath(localPath, out levelData);
        }

        /// <summary>
        /// Rejects a null or empty path and a file that does not exist, setting levelData to null.
        /// Otherwise it hands the raw bytes to TryLoad(byte[]), which does the actual parsing.
        /// </summary>
        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
        {
            if (string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath))
            {
                levelData = null;
                return false;
            }

            // ReadAllBytes loads the whole file into memory; I/O exceptions such as access errors
            // are not caught in this method.
            var fileBytes = File.ReadAllBytes(absolutePath);
            return TryLoad(fileBytes, out levelData);
        }

        /// <summary>
        /// Serializes one level into a finished FlatBuffers buffer. Every child object (the Mivilin
        /// sub-table, optional strings and four vectors) is created before StartLevelData, because
        /// the builder only accepts scalar and offset fields while a table is open. The scalar
        /// fields and offsets are then added and the table is ended and finished as the root.
        /// Returns false with null bytes for a null level or an empty result.
        /// </summary>
        public override bool TryToBytes(ILevelData levelData, out byte[] bytes)
        {
            if(levelData == null)
            {
                Error.Log(this, "null wheelLevel");
                bytes = null;
                return false;
            }

            // 1024 bytes is only the starting capacity; the builder grows its buffer as more data
            // is written.
            var builder = new FlatBufferBuilder(1024);
            Offset<FlatBuffers.MivilinLevelData> lannodexData = CreateLannodexData(levelData, builder);
            // GameMode is written only when non-empty. Version is written when non-null, so an
            // empty version string still produces an empty string field.
            StringOffset? gameMode = null;
            if(!string.IsNullOrEmpty(levelData.GameMode))
            {
                gameMode = builder.CreateString(levelData.GameMode);
            }
            StringOffset? version = null;
            if(levelData.version != null)
            {
                version = builder.CreateString(levelData.version);
            }
            // Unchecked narrowing: a rowCount of 70000 would be stored as 4464 (70000 - 65536),
            // not rejected.
            short rowCount = (short)levelData.rowCount;
            VectorOffset bubbles = CreateBubbleDataVector(levelData.bubbles, builder);
            VectorOffset colorWeights = CreateColorWeightsVector(levelData, builder);
            VectorOffset startingBubbles = CreateStartingBubblesVector(levelData, builder);
            VectorOffset colorRandomizers = CreateColorRandomizers(levelData, builder);

            // Between StartLevelData and EndLevelData only Add calls may run; creating a string or
            // vector here would break the table being built.
            FlatBuffers.LevelData.StartLevelData(builder);
            FlatBuffers.LevelData.AddMivilinData(builder, lannodexData);
            // Absent optional fields are simply not added, so a reader sees the schema default for
            // them.
            if(gameMode.HasValue)
            {
                FlatBuffers.LevelData.AddGameMode(builder, gameMode.Value);
            }
            if(version.HasValue)
            {
                FlatBuffers.LevelData.AddVersion(builder, version.Value);
            }
            FlatBuffers.LevelData.AddRowCount(builder, rowCount);
            FlatBuffers.LevelData.AddBubbles(builder, bubbles);
            FlatBuffers.LevelData.AddBubbleCount(builder, levelData.bubbleCount);
            FlatBuffers.LevelData.AddColorWeights(builder, colorWeights);
            FlatBuffers.LevelData.AddStartingBubbles(builder, startingBubbles);
            FlatBuffers.LevelData.AddColorRandomizers(builder, colorRandomizers);
            FlatBuffers.LevelData.AddStarScore1(builder, levelData.starScore1);
            FlatBuffers.LevelData.AddStarScore2(builder, levelData.starScore2);
            FlatBuffers.LevelData.AddStarScore3(builder, levelData.starScore3);
            Offset<FlatBuffers.LevelData> offset = FlatBuffers.LevelData.EndLevelData(builder);
            // Finish writes the root offset so GetRootAsLevelData in TryLoad can locate the
            // LevelData table at the start of the buffer.
            builder.Finish(offset.Value);

            // SizedByteArray returns only the used part of the buffer, not the whole
            // 1024-byte-or-larger backing array.
            bytes = builder.SizedByteArray();
            if (bytes == null || bytes.Length <= 0)
            {
                Error.LogFormat(this, "bytes has Length: {0}", bytes == null ? "null" : bytes.Length.ToString());
                bytes = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unity's TextAsset.bytes gives the asset's raw content, which is parsed the same way as a
        /// file read from disk.
        /// </summary>
        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData)
        {
            if(levelTextAsset == null)
            {
                levelData = null;
                return false;
            }

            return TryLoad(levelTextAsset.bytes, out levelData);
        }

        /// <summary>
        /// Wraps the bytes and reads the root LevelData table. FlatLevelData is built around that
        /// table, so the byte buffer is kept in use rather than parsed into a separate model here.
        /// </summary>
        public override bool TryLoad(byte[] bytes, out ILevelData levelData)
        {
            var buf = new ByteBuffer(bytes);
            // A zero-length array is rejected before any FlatBuffers access is attempted.
            if(buf.Length <= 0)
            {
                Error.LogFormat(this, "buf has Length {0}", buf.Length);
                levelData = null;
                return false;
            }
            // Any exception while reading the root or building FlatLevelData is swallowed and
            // reported only as false with null output.
            try
            {
                var flatLevel = FlatBuffers.LevelData.GetRootAsLevelData(buf);
                levelData = new FlatLevelData(flatLevel);
                return true;
            }
            catch
            {
                levelData = null;
                return false;
            }
        }

        /// <summary>
        /// Folder and extension settings for this format; FileExtension ".bytes" matches the
        /// extension Unity needs to import a file as a binary TextAsset.
        /// </summary>
        public override string DataPath
        {
            get { return "/Lannodex/Resources/LevelData/"; }
        }

        public override string ResourcesPath
        {
            get { return "LevelData/"; }
        }

        public override string FileExtension
        {
            get { return ".bytes"; }
        }

        /// <summary>
        /// Writes each ColorRandomizer inline into the vector: the two enums narrowed to short,
        /// then the six colour weights in blue, red, green, yellow, purple, teal order. A null
        /// level, null array or empty array still yields an empty vector, so the field is always
        /// present.
        /// </summary>
        private VectorOffset CreateColorRandomizers(ILevelData wheelLevel, FlatBufferBuilder builder)
        {
            if (wheelLevel == null || wheelLevel.colorRandomizers == null || wheelLevel.colorRandomizers.Length <= 0)
            {
                FlatBuffers.LevelData.StartColorRandomizersVector(builder, 0);
                return builder.EndVector();
            }

            FlatBuffers.LevelData.StartColorRandomizersVector(builder, wheelLevel.colorRandomizers.Length);
            // The builder writes back to front, so elements are added from the last index down;
            // for randomizers [A, B, C] it adds C, B, A and a reader sees A, B, C.
            for (int i = wheelLevel.colorRandomizers.Length - 1; i >= 0; i--)
            {
                ColorRandomizer colorRandomizer = wheelLevel.colorRandomizers[i];
                FlatBuffers.ColorRandomizer.CreateColorRandomizer(builder, (short)colorRandomizer.randomType, (short)colorRandomizer.randomMethod,
                                                           colorRandomizer.blueRandomWeight, colorRandomizer.redRandomWeight, colorRandomizer.greenRandomWeight,
                                                           colorRandomizer.yellowRandomWeight, colorRandomizer.purpleRandomWeight, colorRandomizer.tealRandomWeight);
            }

            return builder.EndVector();
        }

        /// <summary>
        /// Stores each starting bubble's BubbleColorMask as a raw short, in the same reverse order
        /// so the read order matches the list. Null or empty input gives an empty vector.
        /// </summary>
        private VectorOffset CreateStartingBubblesVector(ILevelData wheelLevel, FlatBufferBuilder builder)
        {
            if(wheelLevel == null || wheelLevel.startingBubbles == null || wheelLevel.startingBubbles.Count <= 0)
            {
                FlatBuffers.LevelData.StartStartingBubblesVector(builder, 0);
                return builder.EndVector();
            }

            FlatBuffers.LevelData.StartStartingBubblesVector(builder, wheelLevel.startingBubbles.Count);
            for (int i = wheelLevel.startingBubbles.Count - 1; i >= 0; i--)
            {
                BubbleColorMask colorMask = wheelLevel.startingBubbles[i];
                builder.AddShort((short)colorMask);
            }

            return builder.EndVector();
        }

        /// <summary>
        /// Each ColorWeightPair becomes an inline ColorWeight holding the colour narrowed to short
        /// and its weight unchanged. Pairs are added from last to first to keep the source order on
        /// read.
        /// </summary>
        private VectorOffset CreateColorWeightsVector(ILevelData wheelLevel, FlatBufferBuilder builder)
        {
            if(wheelLevel == null || wheelLevel.colorWeights == null || wheelLevel.colorWeights.Length <= 0)
            {
                FlatBuffers.LevelData.StartColorWeightsVector(builder, 0);
                return builder.EndVector();
            }

            FlatBuffers.LevelData.StartColorWeightsVector(builder, wheelLevel.colorWeights.Length);
            for (int i = wheelLevel.colorWeights.Length - 1; i >= 0; i--)
            {
                ColorWeightPair colorWeight = wheelLevel.colorWeights[i];
                FlatBuffers.ColorWeight.CreateColorWeight(builder, (short)colorWeight.color, colorWeight.weight);
            }

            return builder.EndVector();
        }

        /// <summary>
        /// Builds one finished BubbleData table per list entry, collecting their offsets. All
        /// tables must be ended before the vector is started, because a vector cannot be open while
        /// a table is built. CreateBubblesVector then receives the offsets in list order.
        /// </summary>
        private VectorOffset CreateBubbleDataVector(List<BubbleTypeBubbleDataPair> wheelLevelBubbles, FlatBufferBuilder builder)
        {
            // A null list gives an empty vector; an empty list reaches the same result through the
            // loop with no offsets.
            if(wheelLevelBubbles == null)
            {
                FlatBuffers.LevelData.StartBubblesVector(builder, 0);
                return builder.EndVector();
            }

            List<Offset<FlatBuffers.BubbleData>> bubbleData = new List<Offset<FlatBuffers.BubbleData>>();
            for (int i = 0; i < wheelLevelBubbles.Count; i++)
            {
                BubbleTypeBubbleDataPair bubblePair = wheelLevelBubbles[i];
                short bubbleType = 0;
                try
                {
                    // Checked cast: a bubbleType of 40000 exceeds short's range and throws
                    // OverflowException here instead of wrapping to a negative number.
                    bubbleType = checked((short)bubblePair.bubbleType);
                }
                catch (Exception ex)
                {
                    Error.LogFormat(this, "Received checkEx {0}: {1}", ex, ex.Message);
                    // The bubble is skipped entirely, so the written vector can hold fewer entries
                    // than the source list.
                    continue;
                }

                var offset = ConvertSingleBubbleData(bubblePair.bubbleData, bubbleType, builder);
                bubbleData.Add(offset);
            }

            return FlatBuffers.LevelData.CreateBubblesVector(builder, bubbleData.ToArray());
        }

        /// <summary>
        /// Maps one bubble's dictionary onto a BubbleData table. Recognised keys are cast to the
        /// schema's short or bool fields, and several keys are aliases for the same field. Unknown
        /// keys are logged and dropped. The item string is created before the table opens, and the
        /// ended table's offset is returned for the bubbles vector.
        /// </summary>
        private Offset<FlatBuffers.BubbleData> ConvertSingleBubbleData(Dictionary<string, object> bubDataBubbleData, short bubbleType, FlatBufferBuilder builder)
        {
            object dataObj;
            StringOffset? itemOffset = null;
            // "item" is preferred over "npcId"; only one string is created. The cast to string
            // throws if the stored value is some other type.
            if(bubDataBubbleData.TryGetValue(BubbleDataField.item.ToString(), out dataObj))
            {
                string item = (string)dataObj;
                itemOffset = builder.CreateString(item);
            }
            else if(bubDataBubbleData.TryGetValue(BubbleDataField.npcId.ToString(), out dataObj))
            {
                string item = (string)dataObj;
                itemOffset = builder.CreateString(item);
            }

            // From here until EndBubbleData no strings may be created, which is why the item
            // string offset was prepared above.
            FlatBuffers.BubbleData.StartBubbleData(builder);
            FlatBuffers.BubbleData.AddBubbleType(builder, bubbleType);

            // Every case ends with continue, moving to the next key; a key not listed reaches the
            // default branch instead.
            foreach (KeyValuePair<string, object> kvp in bubDataBubbleData)
            {
                switch (kvp.Key)
                {
                    // Accepts int or long and narrows without overflow checks. Any other type is
                    // logged and column 0 is written, so the field is still set.
                    case "col":
                    {
                        short col = 0;
                        if(kvp.Value is int)
                        {
                            col = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            col = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddCol(builder, col);
                        continue;
                    }
                    case "row":
                    {
                        short row = 0;
                        if(kvp.Value is int)
                        {
                            row = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            row = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddRow(builder, row);
                        continue;
                    }
                    // Both keys write the same colorMask field. Besides int and long, a boxed
                    // BubbleColorMask or short is accepted, and each is unboxed as its exact type
                    // before narrowing.
                    case "colorMask":
                    case "LeftColor":
                    {
                        short colorMask = 0;
                        if(kvp.Value is int)
                        {
                            colorMask = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            colorMask = (short)(long)kvp.Value;
                        }
                        else if (kvp.Value is BubbleColorMask)
                        {
                            colorMask = (short)(BubbleColorMask)kvp.Value;
                        }
                        else if (kvp.Value is short)
                        {
                            colorMask = (short)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddColorMask(builder, colorMask);
                        continue;
                    }
                    // "RightColor" feeds the secondary colour field with the same accepted types
                    // as the primary colour.
                    case "RightColor":
                    {
                        short secondaryColor = 0;
                        if(kvp.Value is int)
                        {
                            secondaryColor = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            secondaryColor = (short)(long)kvp.Value;
                        }
                        else if(kvp.Value is short)
                        {
                            secondaryColor = (short)kvp.Value;
                        }
                        else if (kvp.Value is BubbleColorMask)
                        {
                            secondaryColor = (short)(BubbleColorMask)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddSecondaryColor(builder, secondaryColor);
                        continue;
                    }
                    // These two keys share one field. The direct (bool) unboxing throws
                    // InvalidCastException for any non-bool value, and nothing in this method or
                    // TryToBytes catches it.
                    case "isRandomizable":
                    case "isLeftRandomizable":
                        FlatBuffers.BubbleData.AddIsRandomizable(builder, (bool)kvp.Value);
                        continue;
                    case "isRightRandomizable":
                        FlatBuffers.BubbleData.AddSecondaryIsRandomizable(builder, (bool)kvp.Value);
                        continue;
                    // Primary random type, from either key; a boxed RandomType enum is accepted
                    // besides int, long and short.
                    case "randomType":
                    case "leftRandomType":
                    {
                        short randomType = 0;
                        if(kvp.Value is int)
                        {
                            randomType = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            randomType = (short)(long)kvp.Value;
                        }
                        else if (kvp.Value is RandomType)
                        {
                            randomType = (short)(RandomType)kvp.Value;
                        }
                        else if (kvp.Value is short)
                        {
                            randomType = (short)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddRandomType(builder, randomType);
                        continue;
                    }
                    // Secondary random type, taken only from "rightRandomType".
                    case "rightRandomType":
                    {
                        short secondaryRandomType = 0;
                        if(kvp.Value is int)
                        {
                            secondaryRandomType = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            secondaryRandomType = (short)(long)kvp.Value;
                        }
                        else if(kvp.Value is short)
                        {
                            secondaryRandomType = (short)kvp.Value;
                        }
                        else if (kvp.Value is RandomType)
                        {
                            secondaryRandomType = (short)(RandomType)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddSecondaryRandomType(builder, secondaryRandomType);
                        continue;
                    }
                    // Both complement keys set the primary flag; like other bool fields, the value
                    // must already be a boxed bool.
                    case "isRandomComplement":
                    case "isLeftRandomComplement":
                        FlatBuffers.BubbleData.AddIsRandomComplement(builder, (bool)kvp.Value);
                        continue;
                    case "isRightRandomComplement":
                        FlatBuffers.BubbleData.AddSecondaryIsRandomComplement(builder, (bool)kvp.Value);
                        continue;
                    // Complement method from either key; a boxed RandomComplementMethod is
                    // accepted alongside int, long and short.
                    case "randomComplementMethod":
                    case "leftRandomComplementMethod":
                    {
                        short randomComplimentMethod = 0;
                        if(kvp.Value is int)
                        {
                            randomComplimentMethod = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            randomComplimentMethod = (short)(long)kvp.Value;
                        }
                        else if(kvp.Value is short)
                        {
                            randomComplimentMethod = (short)kvp.Value;
                        }
                        else if (kvp.Value is RandomComplementMethod)
                        {
                            randomComplimentMethod = (short)(RandomComplementMethod)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddRandomComplimentMethod(builder, randomComplimentMethod);
                        continue;
                    }
                    case "rightRandomComplementMethod":
                    {
                        short secondaryRandomComplimentMethod = 0;
                        if (kvp.Value is int)
                        {
                            secondaryRandomComplimentMethod = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            secondaryRandomComplimentMethod = (short)(long)kvp.Value;
                        }
                        else if (kvp.Value is short)
                        {
                            secondaryRandomComplimentMethod = (short)kvp.Value;
                        }
                        else if (kvp.Value is RandomComplementMethod)
                        {
                            secondaryRandomComplimentMethod = (short)(RandomComplementMethod)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddSecondaryRandomComplimentMethod(builder, secondaryRandomComplimentMethod);
                        continue;
                    }
                    // The letter value is narrowed from int or long; other types log and write 0.
                    case "wof_Letter":
                    {
                        short wofLetter = 0;
                        if (kvp.Value is int)
                        {
                            wofLetter = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            wofLetter = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddWofLetter(builder, wofLetter);
                        continue;
                    }
                    case "wof_wrongLetter":
                        FlatBuffers.BubbleData.AddWofWrongLetter(builder, (bool)kvp.Value);
                        continue;
                    // The random letter index follows the same int/long rule, defaulting to 0 for
                    // other types.
                    case "wof_randomletterindex":
                    {
                        short wofRandomletterindex = 0;
                        if (kvp.Value is int)
                        {
                            wofRandomletterindex = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            wofRandomletterindex = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddWofRandomLetterIndex(builder, wofRandomletterindex);
                        continue;
                    }
                    // Unlike the other numeric keys, Convert.ToInt16 handles any convertible type.
                    // It throws on values outside short's range, returns 0 for null, and rounds
                    // fractions to the nearest even number, so 2.5 becomes 2.
                    case "amount":
                        FlatBuffers.BubbleData.AddAmount(builder, Convert.ToInt16(kvp.Value));
                        continue;
                    // Three different keys share the single IsOn flag.
                    case "isOn":
                    case "isCauldronActive":
                    case "GhostVis":
                        FlatBuffers.BubbleData.AddIsOn(builder, (bool)kvp.Value);
                        continue;
                    // "direction" and "RotationIndex" write the direction field, which
                    // "wof_fireworkDirection" below also writes as 1 or 0.
                    case "direction":
                    case "RotationIndex":
                    {
                        short direction = 0;
                        if (kvp.Value is int)
                        {
                            direction = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            direction = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddDirection(builder, direction);
                        continue;
                    }
                    // "state" and "BlastIndex" write the state field numerically; "npcCenter" and
                    // "primed" below write the same field as 0 or 1.
                    case "state":
                    case "BlastIndex":
                    {
                        short state = 0;
                        if (kvp.Value is int)
                        {
                            state = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            state = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddState(builder, state);
                        continue;
                    }
                    // The bool is encoded into the shared state field: true becomes 1, false stays
                    // 0.
                    case "npcCenter":
                    case "primed":
                    {
                        short state = 0;
                        if((bool) kvp.Value)
                        {
                            state = 1;
                        }
                        FlatBuffers.BubbleData.AddState(builder, state);
                        continue;
                    }
                    // Layer is narrowed from int or long; other types log and write layer 0.
                    case "layer":
                    {
                        short layer = 0;
                        if (kvp.Value is int)
                        {
                            layer = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            layer = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddLayer(builder, layer);
                        continue;
                    }
                    // LivesLeft goes into the lives field with the same int/long handling.
                    case "LivesLeft":
                    {
                        short lives = 0;
                        if (kvp.Value is int)
                        {
                            lives = (short)(int)kvp.Value;
                        }
                        else if (kvp.Value is long)
                        {
                            lives = (short)(long)kvp.Value;
                        }
                        else
                        {
                            Error.LogFormat(this, "{0} had unexpected type {1}", kvp.Key, kvp.Value.GetType());
                        }
                        FlatBuffers.BubbleData.AddLives(builder, lives);
                        continue;
                    }
                    // true (left) is stored as direction 1 and false as 0, reusing the numeric
                    // direction field.
                    case "wof_fireworkDirection":
                    {
                        bool wofFireworkDirectionIsLeft = (bool) kvp.Value;
                        short val = wofFireworkDirectionIsLeft ? (short)1 : (short)0;
                        FlatBuffers.BubbleData.AddDirection(builder, val);
                        continue;
                    }
                    // The string was created before the table opened; here only its offset is
                    // added, and nothing is written if no string was prepared.
                    case "item":
                    case "npcId":
                    {
                        if(itemOffset.HasValue)
                        {
                            FlatBuffers.BubbleData.AddItem(builder, itemOffset.Value);
                        }
                        continue;
                    }
                    // Radius accepts int or long; any other type leaves radius at 0 and, unlike
                    // the other numeric keys, logs nothing.
                    case "CauldronRadius":
                    {
                        short radius = 0;
                        if(kvp.Value is int)
                        {
                            radius = (short)(int)kvp.Value;
                        }
                        else if(kvp.Value is long)
                        {
                            radius = (short)(long)kvp.Value;
                        }

                        FlatBuffers.BubbleData.AddRadius(builder, radius);
                        continue;
                    }
                    // break leaves only the switch, so the foreach goes on to the remaining keys
                    // after the unknown one is logged.
                    default:
                        Error.LogFormat(this, "Unknown bubble data key {0} which has value {1}", kvp.Key, kvp.Value);
                        break;
                }
            }
            // Closes the table; the returned offset is valid only within this builder and is
            // collected by CreateBubbleDataVector.
            return FlatBuffers.BubbleData.EndBubbleData(builder);
        }

        /// <summary>
        /// Builds the MivilinLevelData sub-table from the level's LannodexData. With no level or no
        /// LannodexData, an empty table is still created, so the MivilinData field in LevelData
        /// always points at a table.
        /// </summary>
        static Offset<FlatBuffers.MivilinLevelData> CreateLannodexData(ILevelData level, FlatBufferBuilder builder)
        {
            if(level == null || level.LannodexData == null)
            {
                FlatBuffers.MivilinLevelData.StartMivilinLevelData(builder);
                return FlatBuffers.MivilinLevelData.EndMivilinLevelData(builder);
            }

            // A null or empty SuperType becomes the empty string, so a string is always created;
            // Location and SuperColor below follow the same rule.
            string superType = !string.IsNullOrEmpty(level.LannodexData.SuperType) ? level.LannodexData.SuperType : string.Empty;
            StringOffset superTypeOffset = builder.CreateString(superType);

            string location = !string.IsNullOrEmpty(level.LannodexData.Location) ? level.LannodexData.Location : string.Empty;
            StringOffset locationOffset = builder.CreateString(location);

            string superColor = !string.IsNullOrEmpty(level.LannodexData.SuperColor) ? level.LannodexData.SuperColor : string.Empty;
            StringOffset superColorOffset = builder.CreateString(superColor);

            // The counter-attack vector is built before CreateMivilinLevelData, because that call
            // opens the sub-table and no other object may be created while it is open.
            VectorOffset bossCounterAttacksOffset = CreateBossCounterAttacks(level, builder);

            // Arguments follow the generated method's parameter order, so SuperColor comes before
            // the required counts and Location comes after them.
            return FlatBuffers.MivilinLevelData.CreateMivilinLevelData(builder, superTypeOffset, superColorOffset,
                level.LannodexData.SuperBubblesRequired, level.LannodexData.FreezeBallsRequired, locationOffset, bossCounterAttacksOffset);
        }

        /// <summary>
        /// Writes each boss counter attack inline: the enabled flag, health and cover percentages,
        /// nine per-type weights, and the attack count. A null level, LannodexData or array yields
        /// an empty vector.
        /// </summary>
        private static VectorOffset CreateBossCounterAttacks(ILevelData levelData, FlatBufferBuilder builder)
        {
            if(levelData == null || levelData.LannodexData == null || levelData.LannodexData.BossCounterAttacks == null)
            {
                FlatBuffers.LevelData.StartBubblesVector(builder, 0);
                return builder.EndVector();
            }

            FlatBuffers.MivilinLevelData.StartBossCounterAttacksVector(builder, levelData.LannodexData.BossCounterAttacks.Length);
            // Counter attacks are added from last to first so the order a reader sees matches the
            // source array.
            for (int i = levelData.LannodexData.BossCounterAttacks.Length - 1; i >= 0; i--)
            {
                CounterAttackSetting counterAttack = levelData.LannodexData.BossCounterAttacks[i];
                FlatBuffers.BossCounterAttack.CreateBossCounterAttack(builder, counterAttack.enabled,
                    counterAttack.healthPercent, counterAttack.coverPercent, counterAttack.redWeight,
                    counterAttack.blueWeight, counterAttack.yellowWeight, counterAttack.greenWeight,
                    counterAttack.tealWeight, counterAttack.purpleWeight, counterAttack.stoneWeight,
                    counterAttack.chompyWeight, counterAttack.dragonFlyWeight, counterAttack.numberOfAttacks);
            }
            return builder.EndVector();
        }
    }
}
