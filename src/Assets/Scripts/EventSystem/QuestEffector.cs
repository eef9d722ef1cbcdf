// What happened to a Papa's quest or a levels challenge (papaQuest / levelsChallengeEvent analytics).
public enum QuestEffector
{
    /// <summary>
    /// Add new values at the end so existing values keep their ordinals.
    /// </summary>
    STARTED,
    EXTEND,
    PAYWIN,
    WIN,
    COMPLETED,
    FAIL,
    REWARDED
}
