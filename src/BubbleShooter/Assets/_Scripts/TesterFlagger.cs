/*
 * On release of the A key, logs as errors how many entries ids holds, then how many distinct ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TesterFlagger : MonoBehaviour
{
	
	void Update ()
    {
        if (Input.GetKeyUp(KeyCode.A))
        {
	        StartCoroutine(Impersonate());
        }
	}

    string[] ids = new string[0];


    
    IEnumerator Impersonate()
    {
        Debug.LogError(ids.Length);
        List<string> count = new List<string>();
        for (int i = 0; i < ids.Length; i++)
        {
            // Only first occurrences are added, so ids {x, x, y} gives a count of 2.
            if (!count.Contains(ids[i]))
                count.Add(ids[i]);
        }

        Debug.LogError(count.Count);

        yield return null;
    }

}
