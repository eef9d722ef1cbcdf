/*
 * A MonoBehaviour whose Start and Update methods have no body.
 */
using UnityEngine;

public class MissionProgress : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
