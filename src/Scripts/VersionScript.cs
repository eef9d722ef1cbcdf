// The version of the running build ("1.0.2"), which picks the level cap in GameConstants.GetMaxLevel.
using UnityEngine;

public static class VersionScript
{
    public static string GetVersion()
    {
        return Application.version;
    }
}
