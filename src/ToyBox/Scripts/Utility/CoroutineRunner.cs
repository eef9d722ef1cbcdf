/*
 * Keeps the first instance as a global coroutine host; later instances remove only their own
 * component, leaving their GameObject.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour 
{

	#region Properties
	public static CoroutineRunner Instance { get; private set; }

	#endregion Properties

	#region MonoBehaviour Methods

	private void Awake()
	{
		if( Instance != null && Instance.gameObject != null )
		{
			Destroy( this );
			return;
		}

		Instance = this;
	}

	#endregion MonoBehaviour Methods

}
