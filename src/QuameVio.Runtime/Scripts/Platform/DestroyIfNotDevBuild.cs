using UnityEngine;

public class DestroyIfNotDevBuild : MonoBehaviour 
{

	#region MonoBehaviour Methods
	private void Awake()
	{
		Destroy( gameObject );
	}

	#endregion MonoBehaviour Methods
}
