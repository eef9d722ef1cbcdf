/*
 * Empty component: only a parameterless constructor with no body.
 */
using UnityEngine;

public class FrameLimiter : MonoBehaviour
{
	public FrameLimiter()
	{
	}
}
