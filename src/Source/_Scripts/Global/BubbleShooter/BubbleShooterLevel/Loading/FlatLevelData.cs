/*
 * Turns a FlatBuffers LevelData into the game's in-memory level. The constructor copies the scalar
 * fields, then rebuilds the bubble list, color weights, starting bubbles and color randomizers
 * from the buffer's vectors. ReadBubble turns each BubbleData into the key-to-value dictionary a
 * bubble loads from, and ReadLannodexData copies the optional MivilinLevelData sub-table into a
 * LannodexLevelData. Afterwards no property reads the buffer again. Of all the properties, only
 * bubbleCount reports changes, through BubbleCountChangedEvent.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    // A level read from a FlatBuffers LevelData. Everything is read when it is made (a buffer that is no level fails
    // here, so FlatBuffersLoader.TryLoad lets the next loader try) and can then be changed like any ILevelData.
    //
    // A BubbleData keeps several save data keys in one field (FlatBuffersLoader.ConvertSingleBubbleData). Reading
    // back, each field is given under every key that shares it: a bubble loads only the keys it knows, so each
    // bubble finds its own. A field left out of the buffer had its default value, so every field is given.
    public class FlatLevelData : ILevelData
    {
        /// <summary>
        /// Backing field, so the setter can compare the old and new counts before raising the
        /// event.
        /// </summary>
        private short m_bubbleCount;

        /// <summary>
        /// Raised with the new count, and only when the count really changes.
        /// </summary>
        public event Action<int> BubbleCountChangedEvent;

        public FlatLevelData(FlatBuffers.LevelData flatLevel)
        {
            GameMode = flatLevel.GameMode;
            version = flatLevel.Version;
            rowCount = flatLevel.RowCount;
            m_bubbleCount = flatLevel.BubbleCount;
            starScore1 = flatLevel.StarScore1;
            starScore2 = flatLevel.StarScore2;
            starScore3 = flatLevel.StarScore3;

            // An absent or empty vector gives an empty list, never null.
            bubbles = new List<BubbleTypeBubbleDataPair>(flatLevel.BubblesLength);
            for (int i = 0; i < flatLevel.BubblesLength; i++)
            {
                // Bubbles(i) returns null only when the vector field is absent; BubblesLength is
                // then 0 and the loop never runs, so .Value is reached only when the vector
                // exists.
                bubbles.Add(ReadBubble(flatLevel.Bubbles(i).Value));
            }

            colorWeights = new ColorWeightPair[flatLevel.ColorWeightsLength];
            for (int i = 0; i < colorWeights.Length; i++)
            {
                FlatBuffers.ColorWeight colorWeight = flatLevel.ColorWeights(i).Value;
                // The stored short is cast straight to BubbleColorMask, so it has to hold the
                // mask's numeric value.
                colorWeights[i] = new ColorWeightPair((BubbleColorMask)colorWeight.Color, colorWeight.Weight);
            }

            startingBubbles = new ObservedList<BubbleColorMask>();
            for (int i = 0; i < flatLevel.StartingBubblesLength; i++)
            {
                startingBubbles.Add((BubbleColorMask)flatLevel.StartingBubbles(i));
            }

            colorRandomizers = new ColorRandomizer[flatLevel.ColorRandomizersLength];
            for (int i = 0; i < colorRandomizers.Length; i++)
            {
                FlatBuffers.ColorRandomizer flatRandomizer = flatLevel.ColorRandomizers(i).Value;
                // RandomType goes through the constructor and the other fields are set afterwards.
                // The six weights are matched by name, so their order in the buffer does not
                // matter here.
                var colorRandomizer = new ColorRandomizer((RandomType)flatRandomizer.RandomType);
                colorRandomizer.randomMethod = (RandomMethod)flatRandomizer.RandomMethod;
                colorRandomizer.blueRandomWeight = flatRandomizer.Blue;
                colorRandomizer.redRandomWeight = flatRandomizer.Red;
                colorRandomizer.greenRandomWeight = flatRandomizer.Green;
                colorRandomizer.yellowRandomWeight = flatRandomizer.Yellow;
                colorRandomizer.purpleRandomWeight = flatRandomizer.Purple;
                colorRandomizer.tealRandomWeight = flatRandomizer.Teal;
                colorRandomizers[i] = colorRandomizer;
            }

            // MivilinData is null for a level without it; ReadLannodexData then returns a fresh,
            // unfilled LannodexLevelData, so LannodexData is never null.
            LannodexData = ReadLannodexData(flatLevel.MivilinData);
        }

        public string GameMode { get; set; }

        public string version { get; private set; }

        public int rowCount { get; set; }

        public List<BubbleTypeBubbleDataPair> bubbles { get; set; }

        public short bubbleCount
        {
            get
            {
                return m_bubbleCount;
            }
            set
            {
                short oldCount = m_bubbleCount;
                m_bubbleCount = value;
                // For example, going from 30 to 29 raises the event with 29, while setting 29
                // again raises nothing. The event is skipped when nobody subscribes.
                if (oldCount != m_bubbleCount && BubbleCountChangedEvent != null)
                {
                    BubbleCountChangedEvent(m_bubbleCount);
                }
            }
        }

        public ColorWeightPair[] colorWeights { get; set; }

        public ObservedList<BubbleColorMask> startingBubbles { get; private set; }

        public ColorRandomizer[] colorRandomizers { get; private set; }

        public int starScore1 { get; private set; }

        public int starScore2 { get; private set; }

        public int starScore3 { get; private set; }

        public LannodexLevelData LannodexData { get; private set; }

        private static BubbleTypeBubbleDataPair ReadBubble(FlatBuffers.BubbleData flatBubble)
        {
            var data = new Dictionary<string, object>();
            data["col"] = (int)flatBubble.Col;
            data["row"] = (int)flatBubble.Row;

            data["colorMask"] = (int)flatBubble.ColorMask;
            // LeftColor shares ColorMask, so a one-color bubble's color and a two-color bubble's
            // left color are the same stored value. The right-hand keys come from the Secondary
            // fields.
            data["LeftColor"] = (int)flatBubble.ColorMask;
            data["RightColor"] = (int)flatBubble.SecondaryColor;
            data["isRandomizable"] = flatBubble.IsRandomizable;
            data["isLeftRandomizable"] = flatBubble.IsRandomizable;
            data["isRightRandomizable"] = flatBubble.SecondaryIsRandomizable;
            data["randomType"] = (int)flatBubble.RandomType;
            data["leftRandomType"] = (int)flatBubble.RandomType;
            data["rightRandomType"] = (int)flatBubble.SecondaryRandomType;
            data["isRandomComplement"] = flatBubble.IsRandomComplement;
            data["isLeftRandomComplement"] = flatBubble.IsRandomComplement;
            data["isRightRandomComplement"] = flatBubble.SecondaryIsRandomComplement;
            data["randomComplementMethod"] = (int)flatBubble.RandomComplimentMethod;
            data["leftRandomComplementMethod"] = (int)flatBubble.RandomComplimentMethod;
            data["rightRandomComplementMethod"] = (int)flatBubble.SecondaryRandomComplimentMethod;

            data["wof_Letter"] = (int)flatBubble.WofLetter;
            data["wof_wrongLetter"] = flatBubble.WofWrongLetter;
            data["wof_randomletterindex"] = (int)flatBubble.WofRandomLetterIndex;
            data["amount"] = (int)flatBubble.Amount;

            // One IsOn flag feeds three keys, so whichever of them a bubble kind reads gets the
            // same value.
            data["isOn"] = flatBubble.IsOn;
            data["isCauldronActive"] = flatBubble.IsOn;
            data["GhostVis"] = flatBubble.IsOn;

            // The boolean forms first: written back in this order, the number is what the shared field keeps.
            data["wof_fireworkDirection"] = flatBubble.Direction != 0;
            data["direction"] = (int)flatBubble.Direction;
            data["RotationIndex"] = (int)flatBubble.Direction;
            // Each boolean key is true for any nonzero State. For example, State 2 gives npcCenter
            // = true, primed = true, state = 2 and BlastIndex = 2.
            data["npcCenter"] = flatBubble.State != 0;
            data["primed"] = flatBubble.State != 0;
            data["state"] = (int)flatBubble.State;
            data["BlastIndex"] = (int)flatBubble.State;

            data["layer"] = (int)flatBubble.Layer;
            data["LivesLeft"] = (int)flatBubble.Lives;
            data["CauldronRadius"] = (int)flatBubble.Radius;

            string item = flatBubble.Item;
            // An absent Item is the one case where keys are left out: neither item nor npcId is
            // set, so a bubble looking for them finds no entry.
            if (item != null)
            {
                data[BubbleDataField.item.ToString()] = item;
                data[BubbleDataField.npcId.ToString()] = item;
            }

            var pair = new BubbleTypeBubbleDataPair();
            // The bubble type string is copied as stored, null when absent.
            pair.bubbleType = flatBubble.BubbleType;
            pair.bubbleData = data;
            return pair;
        }

        private static LannodexLevelData ReadLannodexData(FlatBuffers.MivilinLevelData? flatMivilinData)
        {
            var lannodexData = new LannodexLevelData();
            // Without MivilinData every LannodexLevelData field keeps its starting value.
            if (!flatMivilinData.HasValue)
            {
                return lannodexData;
            }

            FlatBuffers.MivilinLevelData mivilinData = flatMivilinData.Value;
            lannodexData.SuperType = mivilinData.SuperType;
            lannodexData.SuperColor = mivilinData.SuperColor;
            lannodexData.SuperBubblesRequired = mivilinData.SuperBubblesRequired;
            lannodexData.FreezeBallsRequired = mivilinData.FreezeBallsRequired;
            lannodexData.Location = mivilinData.Location;

            // With no attacks, BossCounterAttacks is left as LannodexLevelData sets it rather than
            // given an empty array.
            if (mivilinData.BossCounterAttacksLength > 0)
            {
                lannodexData.BossCounterAttacks = new CounterAttackSetting[mivilinData.BossCounterAttacksLength];
                for (int i = 0; i < lannodexData.BossCounterAttacks.Length; i++)
                {
                    // Each element is a 26-byte struct read in place; its values are copied into a
                    // new CounterAttackSetting, so the setting does not depend on the buffer
                    // afterwards.
                    FlatBuffers.BossCounterAttack attack = mivilinData.BossCounterAttacks(i).Value;
                    CounterAttackSetting setting = new CounterAttackSetting();
                    setting.enabled = attack.Enabled;
                    setting.healthPercent = attack.HealthPercent;
                    setting.coverPercent = attack.CoverPercent;
                    setting.redWeight = attack.RedWeight;
                    setting.blueWeight = attack.BlueWeight;
                    setting.yellowWeight = attack.YellowWeight;
                    setting.greenWeight = attack.GreenWeight;
                    setting.tealWeight = attack.TealWeight;
                    setting.purpleWeight = attack.PurpleWeight;
                    setting.stoneWeight = attack.StoneWeight;
                    setting.chompyWeight = attack.ChompyWeight;
                    setting.dragonFlyWeight = attack.DragonFlyWeight;
                    setting.numberOfAttacks = attack.NumberOfAttacks;
                    lannodexData.BossCounterAttacks[i] = setting;
                }
            }
            return lannodexData;
        }
    }
}
