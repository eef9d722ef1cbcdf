/*
 * Each enable loads a prefab by Resources path and instantiates it under targetRect; each disable
 * destroys that instance.
 */
using UnityEngine;

public class UIPrefabLoader : MonoBehaviour 
{
	[SerializeField]
	private RectTransform targetRect;
	
	[SerializeField]
	private string prefabPathToInstantiate;
	
	GameObject instantiatedObject;
	
	void OnEnable()
	{
		var prefabToInstantiate = Resources.Load(prefabPathToInstantiate) as GameObject;
		instantiatedObject = GameObject.Instantiate(prefabToInstantiate) as GameObject;
		
		instantiatedObject.transform.SetParent(targetRect);
		
		// SetParent keeps the world position by default, so local position and scale are reset to
		// sit centered at unit scale.
		instantiatedObject.transform.localPosition = Vector3.zero;
		instantiatedObject.transform.localScale = new Vector3(1,1,1);
	}
	
	void OnDisable()
	{
		if(instantiatedObject != null)
		{
			GameObject.Destroy(instantiatedObject);
		}
	}
}
