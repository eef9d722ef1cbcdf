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
#if UNITY_EDITOR
		if ( m_dontDestroyInEditor )
		{
			return;
		}
#else
		if ( Debug.isDebugBuild )
		{
			return;
		}
#endif
		Destroy( gameObject );
	}

	#endregion MonoBehaviour Methods
}
