/*
 * Looks up the sprite for an icon by its string id.
 */
using UnityEngine;
using static GameConstants;

public interface IIconDatabase
{
    Sprite GetIcon(string iconId);
}
