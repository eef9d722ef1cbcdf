/// <summary>
/// How a level ended: won, lost, quit or closed.
/// </summary>
public enum LevelOutcome
{
    WON,
    LOST,
    QUIT,
    CLOSED
}
