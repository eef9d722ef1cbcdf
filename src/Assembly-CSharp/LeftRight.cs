/*
 * Side selector numbered from 1, so a default value of zero names neither side.
 */
using UnityEngine;

public enum LeftRight
{
    Left = 1,
    Right = 2
}
