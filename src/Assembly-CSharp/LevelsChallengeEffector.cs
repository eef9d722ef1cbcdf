/*
 * Stages a levels challenge can report, from starting through failing, winning or paying to win,
 * to being rewarded.
 */
using QuameVio.Core;
using UnityEngine;

public enum LevelsChallengeEffector
{
    STARTED,
    FAILED,
    WON,
    PAID_TO_WIN,
    REWARDED
}
