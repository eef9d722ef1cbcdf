/*
 * Holds one bubble-shooter level's data: the grid bubbles, the row count, star thresholds, the
 * game mode, per-level settings and a nested block of mode-specific data. Bubble count, starting
 * bubbles and color weights are stored in the nested LevelSettings object, and the outer class
 * only passes them through. Changes to the bubble count travel from LevelSettings' event to this
 * class's own BubbleCountChangedEvent through a handler subscribed in the constructor. Static
 * helpers read any ILevelData to tell boss levels, pick an id from the level's super type, and
 * tally collect objectives from the bubble list. The obsolete lower-case properties forward to
 * LannodexData or GameMode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuameVio.BubbleShooter;
using Newtonsoft.Json;

namespace QuameVio.Lannodex
{
    public class LannodexLevelData : ILevelData, ILevelDataEvents
    {
        /// <summary>
        /// Settings object that the outer level data reads and writes through; it raises its own
        /// event when the bubble count changes.
        /// </summary>
        [Serializable]
        public class LevelSettings
        {
            private short m_bubbleCount = 0;

            public ObservedList<BubbleColorMask> startingBubbles;

            public List<ColorWeightPair> colorWeights;

            public short bubbleCount
            {
                get
                {
                    return m_bubbleCount;
                }
                // The event fires only when the stored value actually changes, so setting 5 twice
                // in a row raises it once, with 5.
                set
                {
                    int oldCount = (int)m_bubbleCount;
                    m_bubbleCount = value;

                    if(oldCount != m_bubbleCount)
                    {
                        if(BubbleCountChangedEvent != null)
                        {
                            BubbleCountChangedEvent((int)m_bubbleCount);
                        }
                    }
                }
            }

            public event System.Action<int> BubbleCountChangedEvent;

            /// <summary>
            /// Builds one ColorWeightPair for every mask returned by GetValues except None, and
            /// logs an error if Teal was not among them. It then fills startingBubbles with three
            /// None entries, so a new level starts with three empty slots.
            /// </summary>
            public LevelSettings()
            {
                colorWeights = new List<ColorWeightPair>();
                bool foundTeal = false;

                foreach (BubbleColorMask mask in BubbleColorMaskExtensions.GetValues())
                {
                    // BubbleColorMask.none corresponds to the null or invalid color
                    if (mask == BubbleColorMask.None)
                        continue;

                    ColorWeightPair weightPair = new ColorWeightPair(mask);
                    colorWeights.Add(weightPair);

                    if(mask == BubbleColorMask.Teal)
                    {
                        foundTeal = true;
                    }
                }

                if(!foundTeal)
                {
                    LogIt.Error(this, "Missing Teal.");
                }

                startingBubbles = new ObservedList<BubbleColorMask>();
                for (int i = 0; i < 3; i++)
                {
                    startingBubbles.Add(BubbleColorMask.None);
                }
            }
        }

        /// <summary>
        /// Public field: assigning a new LevelSettings here does not move the bubble-count
        /// subscription made in the constructor, which stays on the instance created there.
        /// </summary>
        public LevelSettings levelSettings;

        /// <summary>
        /// Creates the settings, one ColorRandomizer for each of Random_1 to Random_15, and links
        /// the settings' bubble-count event to this object's event.
        /// </summary>
        public LannodexLevelData()
        {
            levelSettings = new LevelSettings();
            colorRandomizers = new ColorRandomizer[]
            {
                new ColorRandomizer(RandomType.Random_1),
                new ColorRandomizer(RandomType.Random_2),
                new ColorRandomizer(RandomType.Random_3),
                new ColorRandomizer(RandomType.Random_4),
                new ColorRandomizer(RandomType.Random_5),
                new ColorRandomizer(RandomType.Random_6),
                new ColorRandomizer(RandomType.Random_7),
                new ColorRandomizer(RandomType.Random_8),
                new ColorRandomizer(RandomType.Random_9),
                new ColorRandomizer(RandomType.Random_10),
                new ColorRandomizer(RandomType.Random_11),
                new ColorRandomizer(RandomType.Random_12),
                new ColorRandomizer(RandomType.Random_13),
                new ColorRandomizer(RandomType.Random_14),
                new ColorRandomizer(RandomType.Random_15)
            };

            levelSettings.BubbleCountChangedEvent += OnBubbleCountChanged;
        }

        public string GameMode { get; set; }

        /// <summary>
        /// Same value as bubbleCount below, which reads and writes levelSettings.bubbleCount, so
        /// setting either one can raise BubbleCountChangedEvent.
        /// </summary>
        public short BubbleCount
        {
            get
            {
                return bubbleCount;
            }
            set
            {
                bubbleCount = value;
            }
        }

        /// <summary>
        /// Re-raises the LevelSettings change with the new count, so listeners on this object never
        /// need a reference to levelSettings.
        /// </summary>
        private void OnBubbleCountChanged(int obj)
        {
            if (BubbleCountChangedEvent != null)
            {
                BubbleCountChangedEvent(obj);
            }
        }

        public event Action<int> BubbleCountChangedEvent;
        public event Action<int> StarScore1ChangedEvent;
        public event Action<int> StarScore2ChangedEvent;
        public event Action<int> StarScore3ChangedEvent;

        /// <summary>
        /// Removes the handler added in the constructor when the garbage collector finalizes this
        /// object.
        /// </summary>
        ~LannodexLevelData()
        {
            levelSettings.BubbleCountChangedEvent -= OnBubbleCountChanged;
        }

        /// <summary>
        /// Constant; every instance reports "5" whatever was loaded.
        /// </summary>
        public string version
        {
            get
            {
                return "5";
            }
        }

        public int rowCount { get; set; }

        public List<BubbleTypeBubbleDataPair> bubbles { get; set; }

        // NOTE: since you can only drag and drop ILevelData object to the LevelLoader script
        //		 all variables must be marked as properties. Otherwise the level loader script won't see it
        public ColorRandomizer[] colorRandomizers { get; set; }

        public short bubbleCount
        {
            get
            {
                return levelSettings.bubbleCount;
            }

            set
            {
                levelSettings.bubbleCount = value;
            }
        }

        /// <summary>
        /// Not written as its own JSON member: Newtonsoft serializes the public levelSettings
        /// field, and that field already holds this list.
        /// </summary>
        [JsonIgnore]
        public ObservedList<BubbleColorMask> startingBubbles
        {
            get
            {
                return levelSettings.startingBubbles;
            }

            set
            {
                levelSettings.startingBubbles = value;
            }
        }

        [JsonIgnore]
        public ColorWeightPair[] colorWeights
        {
            get
            {
                return levelSettings.colorWeights.ToArray();
            }

            set
            {
                if(value == null || value.Length <= 0)
                {
                    levelSettings.colorWeights = new List<ColorWeightPair>();
                }
                else
                {
                    levelSettings.colorWeights = new List<ColorWeightPair>(value);
                }
            }
        }

        public int starScore1 { get; set; }
        public int starScore2 { get; set; }
        public int starScore3 { get; set; }

        // Contains Lannodex Specific data
        private QuameVio.BubbleShooter.LannodexLevelData m_lannodexDataBackingField = new QuameVio.BubbleShooter.LannodexLevelData();
        /// <summary>
        /// Starts as a fresh instance per level, so reads through the forwarding properties below
        /// find an object unless null is assigned here.
        /// </summary>
        public QuameVio.BubbleShooter.LannodexLevelData LannodexData
        {
            get
            {
                return m_lannodexDataBackingField;
            }
            set
            {
                m_lannodexDataBackingField = value;
            }
        }

        /// <summary>
        /// Compares the GameMode string with the enum names BossOnly and BossWithNpc, so the
        /// comparison is case-sensitive; a null level is not a boss level.
        /// </summary>
        public static bool GetIsBossLevel(ILevelData lData)
        {
            if(lData == null)
            {
                return false;
            }

            return (lData.GameMode == global::GameMode.BossOnly.ToString() || lData.GameMode == global::GameMode.BossWithNpc.ToString());
        }

        /// <summary>
        /// Maps four known SuperType strings to fixed ids; any other value, including null, logs an
        /// error and returns null. A null level returns null without logging.
        /// </summary>
        public static string GetSuperMivilinId(ILevelData lData)
        {
            if (lData == null)
            {
                return null;
            }

            switch (lData.LannodexData.SuperType)
            {
                case "North":
                    return "Smurfette";
                case "Bounce":
                    return "ClumsyMivilin";
                case "Bomb":
                    return "HeftyMivilin";
                case "V Split":
                    return "BrainyMivilin";
                default:
                    LogIt.Error("LannodexLevelData", "Unable to find superMivilinId for superType " + lData.LannodexData.SuperType);
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null level and for the BossOnly and PopBubbles modes. Otherwise it
        /// counts item bubbles (type 2) per item id and skips bubbles with a null or empty id. At
        /// the first NPC bubble (type 33) it records that NPC's id with total 1 and stops scanning.
        /// For example, types [2 itemA, 2 itemA, 33 npcX, 2 itemB] give itemA with total 2 and npcX
        /// with total 1; itemB is never reached.
        /// </summary>
        public static ItemProgress[] GetLevelCollectObjectives(ILevelData lData)
        {
            if (lData == null)
            {
                return null;
            }

            if (lData.GameMode == global::GameMode.BossOnly.ToString() ||
                lData.GameMode == global::GameMode.PopBubbles.ToString())
            {
                return null;
            }

            Dictionary<string, int> itemIdCountMap = new Dictionary<string, int>();

            for (int i = 0; i < lData.bubbles.Count; i++)
            {
                string itemId = null;

                // item bubble
                if(lData.bubbles[i].bubbleType == 2)
                {
                    itemId = ItemBubble.GetItemId(lData.bubbles[i].bubbleData);
                }
                // npc bubble
                else if(lData.bubbles[i].bubbleType == 33)
                {
                    itemId = NpcBubble.GetNpcId(lData.bubbles[i].bubbleData);
                    itemIdCountMap[itemId] = 1;
                    break;
                }

                if (string.IsNullOrEmpty(itemId))
                {
                    continue;
                }

                if (!itemIdCountMap.ContainsKey(itemId))
                {
                    itemIdCountMap.Add(itemId, 1);
                }
                else
                {
                    itemIdCountMap[itemId]++;
                }
            }

            // One entry per distinct id, with before and after quantities zeroed and the counted
            // total as the goal; order follows the dictionary's enumeration.
            ItemProgress[] progress = new ItemProgress[itemIdCountMap.Count];

            int index = 0;
            foreach (KeyValuePair<string, int> kvp in itemIdCountMap)
            {
                progress[index].stringId = kvp.Key;
                progress[index].beforeQuantity = 0;
                progress[index].afterQuantity = 0;
                progress[index].totalQuantity = kvp.Value;
                index++;
            }

            return progress;
        }

        // DEPRECATED ###################################################################################
        [Obsolete("Please use LannodexData.BossCounterAttacks instead! This old property should be removed after version 1.10 .")]
        public CounterAttackSetting[] bossCounterAttacks
        {
            get
            {
                return LannodexData.BossCounterAttacks;
            }
            set
            {
                LannodexData.BossCounterAttacks = value;
            }
        }

        [Obsolete("Please use LannodexData.SuperColor instead! This old property should be removed after version 1.10 .")]
        public string superColor
        {
            get
            {
                return LannodexData.SuperColor;
            }
            set
            {
                LannodexData.SuperColor = value;
            }
        }

        [Obsolete("Use LannodexData.SuperType instead! This old property should be removed after version 1.10 .")]
        public string superType
        {
            get
            {
                return LannodexData.SuperType;
            }
            set
            {
                LannodexData.SuperType = value;
            }
        }


        [Obsolete("Use LannodexData.FreezeBallsRequired instead! This old property should be removed after version 1.10 .")]
        public short freezeBallsRequired
        {
            get
            {
                return LannodexData.FreezeBallsRequired;
            }
            set
            {
                LannodexData.FreezeBallsRequired = value;
            }
        }


        [Obsolete("Use LannodexData.Location instead! This old property should be removed after version 1.10 .")]
        public string location
        {
            get
            {
                return LannodexData.Location;
            }
            set
            {
                LannodexData.Location = value;
            }
        }

        [Obsolete("Use LannodexData.SuperBubblesRequired instead! This old property should be removed after version 1.10 .")]
        public short superBubblesRequired
        {
            get
            {
                return LannodexData.SuperBubblesRequired;
            }
            set
            {
                LannodexData.SuperBubblesRequired = value;
            }
        }

        /// <summary>
        /// Same backing value as GameMode, so old data written under this name and new data under
        /// GameMode fill the same property.
        /// </summary>
        [Obsolete("Please use GameMode with a capital G instead! This old property should be removed after version 1.10 .")]
        public string gameMode
        {
            get
            {
                return GameMode;
            }
            set
            {
                GameMode = value;
            }
        }
        // END DEPRECATION ###############################################################################
    }
}
