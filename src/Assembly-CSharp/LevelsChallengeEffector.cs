// using QuameVio.Core; (no such namespace in this game)
using UnityEngine;

public enum LevelsChallengeEffector
{
    STARTED,
    FAILED,
    WON,
    PAID_TO_WIN,
    REWARDED
}
