/*
 * Lists the boosters by type; two members are marked obsolete but stay defined so existing
 * references still compile.
 */
using System;
using UnityEngine;

public enum BoosterType
{
    None = 0,
    [Obsolete("This boostertype will be removed eventually. Please do not use this.")]
    Aimline = 1,
    RainbowBubble = 2,
    [Obsolete("We do not use this boostertype anymore starting from 1.12. This booster will be removed eventually.Please do not use this.")]
    QueueExtend = 3,
    SuperFill = 4,
    MoreBubbles = 5,
    CoinsSingle = 6,
    UnlimitedHearts = 7,
    ExtraHearts = 8,
    NPCUnlock = 9,
    CoinsPapaReward = 10,
    HorizontalZap = 11,
    VerticalZap = 12,
    /// <summary>
    /// Values are explicit and skip 13 through 17, so code that casts integers to this enum should
    /// expect gaps, not a dense range.
    /// </summary>
    MivilinLilyBoosterOnce = 18,
    ColorClear = 19,
    StarShower = 20,
    SuperFillInLevel = 21,
}
