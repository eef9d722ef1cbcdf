/*
 * Resets the assigned target's local scale to one on every axis.
 */
using UnityEngine;

public class NormalizeScaleClass : MonoBehaviour
{
	public Transform target;

	public void NormalizeScale ()
	{
		target.localScale = Vector3.one;
	}

}
