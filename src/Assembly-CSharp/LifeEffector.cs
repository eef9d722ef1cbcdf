/*
 * Reasons a life count can change, such as regeneration, boosters, purchase, use, losing or
 * quitting, gifts, video or unlimited mode.
 */
using QuameVio.Core;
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
