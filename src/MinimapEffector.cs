// What happened in a minimap event (minimapEvent analytics).
public enum MinimapEffector
{
    /// <summary>
    /// Append new values at the end to keep existing ordinals stable.
    /// </summary>
    STARTED,
    SENT_BACK,
    WON,
    FAILED,
    REWARDED
}
