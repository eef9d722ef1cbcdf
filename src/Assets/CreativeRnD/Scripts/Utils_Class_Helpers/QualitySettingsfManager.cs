/*
 * Creates one persistent QualitySettingsManager object automatically at startup and offers a
 * memory-based low-end device check.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class QualitySettingsManager : MonoBehaviour
{
    private static QualitySettingsManager m_instance;

    /// <summary>
    /// With no load type given, Unity runs this after the first scene loads, and DontDestroyOnLoad
    /// keeps the object across later scene changes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void CreateInstance()
    {
        GameObject go = new GameObject("QualitySettingsManager");

        m_instance = go.AddComponent<QualitySettingsManager>();
        DontDestroyOnLoad(go);

        LogIt.Log("QualitySettingsManager", "Creating instance of Quality Settings Manager");
    }

    public static bool IsLowEndDevice
    {
        get {
            // systemMemorySize is in megabytes, so 512 counts as low end and 513 does not.
            return SystemInfo.systemMemorySize <= 512; // assume 512 mb or less is low end. 
        }
    }

}
