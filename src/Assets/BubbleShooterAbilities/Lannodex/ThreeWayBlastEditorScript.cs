/*
 * Arrow helper on the three-way blast art. It shows the arrow only in the scene named by
 * m_editorScene and sets the arrow's local rotation for a right or left rotation direction.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ThreeWayBlastEditorScript : MonoBehaviour {
	[SerializeField] private GameObject m_arrow;
	[SerializeField] private string m_editorScene = "LannodexLevelEditor";
	// Use this for initialization
	void Start () {
		if ( SceneManager.GetActiveScene().name == m_editorScene )
		{
			m_arrow.SetActive(true);
		}
		else
		{
			m_arrow.SetActive(false);
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{

	}

	public void RotateArrowLeft()
	{
		var quat = m_arrow.transform.localRotation;
		quat.z = 180f;
		m_arrow.transform.localRotation = quat;
	}

	public void RotateArrowRight()
	{
		m_arrow.transform.localRotation = Quaternion.identity;
	}
}
