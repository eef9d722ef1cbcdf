// Coroutine helpers.
using System.Collections;
using UnityEngine;

public static class CoroutineUtil
{
    // Waits in real time, so it goes on while Time.timeScale is 0 (e.g. during a pause).
    public static IEnumerator WaitForRealSeconds(float seconds)
    {
        float endTime = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
    }
}
