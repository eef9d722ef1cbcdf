// using QuameVio.Core; (no such namespace in this game)
using UnityEngine;

public enum LifeEffector
{
    REGENERATED,
    BOOSTER,
    PURCHASED,
    USED,
    LEVELLOST,
    LEVELQUIT,
    SENT,
    RECEIVED,
    VIDEO,
    EMPTIED,
    START_UNLIMITED
}
