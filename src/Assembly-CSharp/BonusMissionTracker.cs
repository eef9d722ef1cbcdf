/*
 * Names the four stages a bonus mission can report: accepted, progressing, completed or failed.
 */
using UnityEngine;

public enum BonusMissionEffector
{
    ACCEPTED,
    PROGRESS,
    COMPLETED,
    FAILED
}
