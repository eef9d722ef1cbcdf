/*
 * Holds one popup configuration deserialized from JSON with Newtonsoft. It names the prefab to
 * show and whether to dim behind it, and gives text keys, placement prefabs and images, each keyed
 * by a target name. It also sets when the popup opens and closes, the level number, the allowed
 * inputs and the cohorts. FtueInitializer consumes the three FtueTuple arrays: it looks up each
 * target in its own name table and applies the data string to that slot.
 */
using System;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [Serializable]
    public class Ftue
    {
        [Serializable]
        public class FtueTuple
        {
            [JsonProperty]
            public string target = "missing";

            [JsonProperty]
            public string data = "missing";

            public FtueTuple() {}
        }

        public enum OpenCondition
        {
            START,
            TURN,
            FOLLOWUP,
            SUPER_FULL,
            FREEZE,
            LOW_BUBBLES,
            SECOND_CHANCE,
            SUPER_ACTIVATED
        }

        public enum CloseCondition 
        {
            ACTION,
            FIRST_ACTION,
            SUPERFILLTOGGLE,
            STARSHOWERTOGGLE,
            MOREBUBBLESTOGGLE,
            TAP,
            TIMEOUT,
            TURN_END,
            TAP_SUPER
        }

        [JsonProperty]
        public string name = string.Empty;

        [JsonProperty]
        public string prefabName = "FtueOnePanelPopup";

        [JsonProperty]
        public bool showScrim;

        [JsonProperty]
        public FtueTuple[] textKeys = new FtueTuple[0];

        [JsonProperty]
        public FtueTuple[] placements = new FtueTuple[0];

        [JsonProperty]
        public FtueTuple[] images = new FtueTuple[0];

        [JsonProperty]
        public OpenCondition openCondition = OpenCondition.TURN;

        [JsonProperty]
        public string openConditionParam = string.Empty;

        /// <summary>
        /// When the JSON omits this field, the popup closes on a tap or a timeout.
        /// </summary>
        [JsonProperty]
        public CloseCondition[] closeConditions = new CloseCondition[] { CloseCondition.TAP, CloseCondition.TIMEOUT };

        [JsonProperty]
        public int levelNumber;

        /// <summary>
        /// Stays empty unless the JSON supplies inputs.
        /// </summary>
        [JsonProperty]
        public InputLocker.Inputs[] allowedInputs = new InputLocker.Inputs[0];

        public bool shown;

        public int shownCount;

        [JsonProperty]
        public string addBooster;

        [JsonProperty]
        public bool saveCompleteImmediately;

        [JsonProperty]
        public int obstacleId;

        /// <summary>
        /// When the JSON omits this field, the cohort list holds only "CONTROL".
        /// </summary>
        [JsonProperty]
        public string[] ftueCohort = new string[]{ "CONTROL" };
    }
}
