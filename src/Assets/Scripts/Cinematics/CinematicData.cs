/*
 * Stores cinematics, each an id paired with its dialogue lines, in a ScriptableObject asset and
 * looks one up by id.
 */
using UnityEngine;

[System.Serializable]
public class CinematicData
{
    public string cinematicId;
    public DialogueData[] dialogueLines;
}

public class CinematicDatabase : ScriptableObject
{
    public CinematicData[] cinematicData;

    public CinematicData GetCinematicData(string cinematicId)
    {
        if (cinematicData == null || cinematicData.Length == 0)
        {
            Debug.LogError("CinematicDatabase is missing CinematicData.");
            return null;
        }

        // Linear scan that returns the first exact, case-sensitive id match. It returns null
        // silently when nothing matches and logs only when the array is unassigned or empty.
        for (int i = 0; i < cinematicData.Length; i++)
        {
            if (cinematicData[i].cinematicId == cinematicId)
            {
                return cinematicData[i];
            }
        }

        return null;
    }
}
