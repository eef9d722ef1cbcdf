// Which screen-to-screen load Sony.Analytics is timing (loadTime event, loadTrackType).
public enum LoadTimeTrackType
{
    /// <summary>
    /// Names read as the screen left, then the screen entered.
    /// </summary>
    NONE,
    LAUNCH_TITLE,
    TITLE_COLLECTION,
    COLLECTION_GAME,
    COLLECTION_FRIEND,
    FRIEND_COLLECTION,
    GAME_COLLECTION,
    GAME_GAME,
    GAME_MINIMAP,
    MINIMAP_GAME,
    MINIMAP_COLLECTION
}
