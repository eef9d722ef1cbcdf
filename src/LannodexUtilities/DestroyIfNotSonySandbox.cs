/*
 * Destroys its own GameObject as soon as it wakes, unconditionally.
 */
using UnityEngine;

public class DestroyIfNotSonySandbox : MonoBehaviour
{	
	private void Awake()
	{
		Destroy(gameObject);
	}	
}
