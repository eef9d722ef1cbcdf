/*
 * Destroys its own GameObject on Awake; no condition is checked.
 */
using UnityEngine;

public class DestroyIfNoCdn : MonoBehaviour
{	
	private void Awake()
	{
		Destroy(gameObject);	
	}	
}
