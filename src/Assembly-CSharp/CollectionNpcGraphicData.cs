/*
 * Serializable link from an NPC id to a graphic resource path and an animation id to play.
 */
using System;
using UnityEngine;

[Serializable]
public struct CollectionNpcGraphicData
{
    public string npcId;
    public string graphicResourcePath;
    public string npcAnimIdToPlay;
}
