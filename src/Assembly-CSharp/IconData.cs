/*
 * Serializable pairing of an icon's string id with its sprite.
 */
using System;
using UnityEngine;

[Serializable]
public struct IconData
{
    public string id;
    public Sprite icon;
}
