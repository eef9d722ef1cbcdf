/*
 * Destroys its GameObject on Awake when the loaded scene's name contains the search string,
 * ignoring case, e.g. "MyLevelEditor" with the default.
 */
using UnityEngine;

public class DestroyIfLevelEditor : MonoBehaviour
{
	[SerializeField]
	private string m_levelEditorNameSearchString = "LevelEditor";
	
	private void Awake()
	{
		bool isLevelEditor = false;
		
		isLevelEditor = Application.loadedLevelName.ToLower().Contains(m_levelEditorNameSearchString.ToLower());
	
		if(isLevelEditor)
		{
			Destroy(gameObject);
		}
	}	
}
