/// <summary>
/// Level modes are numbered from 1, so a default value of zero names no mode.
/// </summary>
public enum GameMode
{
    PopBubbles = 1,
    RescueMivilin = 2,
    BossOnly = 3,
    BossWithNpc = 4,
}
