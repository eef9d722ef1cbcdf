using UnityEngine;

public class DestroyIfNotCheatBuild : MonoBehaviour 
{

	#region Data
	[SerializeField]
	private bool m_dontDestroyInEditor;

	#endregion Data

	#region MonoBehaviour Methods
	private void Awake()
	{
		Destroy( gameObject );
	}

	#endregion MonoBehaviour Methods
}
