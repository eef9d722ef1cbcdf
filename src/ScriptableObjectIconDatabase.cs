/*
 * Abstract ScriptableObject base that looks up sprites by icon id.
 */
using UnityEngine;

public abstract class ScriptableObjectIconDatabase : ScriptableObject, IIconDatabase
{
    public abstract Sprite GetIcon(string iconId);
}
