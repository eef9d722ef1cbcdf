/*
 * Destroys its GameObject on Awake unless running a development build.
 */
using UnityEngine;

public class DestroyIfNotDevBuild : MonoBehaviour 
{

	#region MonoBehaviour Methods
	private void Awake()
	{
		// Debug.isDebugBuild is true in the Editor, so the object stays there.
		if ( !Debug.isDebugBuild )
			Destroy( gameObject );
	}

	#endregion MonoBehaviour Methods
}
