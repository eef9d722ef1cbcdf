using UnityEngine;

// This class is used to disable multi-touch on either iOS or Android.
public class DisableMultitouch : MonoBehaviour 
{

	#region MonoBehaviour Methods

	private void Awake()
	{
		Input.multiTouchEnabled = false;
	}

	private void OnDestroy()
	{
		Input.multiTouchEnabled = true;
	}

	#endregion MonoBehaviour Methods

}
