/*
 * Loads a sprite from a DelayedAsset into an Image, or into a SpriteRenderer when no Image is set,
 * each time the component is enabled.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

using UnityEngine.SceneManagement;

public class DelayedSpriteLoader : MonoBehaviour
{
	[SerializeField]
	[DelayedAssetType(typeof(Sprite))]
	private DelayedAsset spriteReference;
	
	[SerializeField]
	private UnityEngine.UI.Image m_imageToLoadSpriteIn;
	
	[SerializeField]
	private SpriteRenderer m_spriteRendererToLoadSpriteIn;
	
	/// <summary>
	/// False unloads the asset on every disable; true unloads only on destroy. Neither happens
	/// while the active scene is named LannodexLevelEditor.
	/// </summary>
	[SerializeField]
	private bool m_unloadOnDestroy;
	
	private void OnEnable()
	{
		if(m_imageToLoadSpriteIn)
		{
			m_imageToLoadSpriteIn.sprite = (Sprite)spriteReference.Load();
		}
		else if(m_spriteRendererToLoadSpriteIn)
		{
			m_spriteRendererToLoadSpriteIn.sprite = (Sprite)spriteReference.Load();
		}
	}
	
	private void OnDisable()
	{
		if (SceneManager.GetActiveScene().name == "LannodexLevelEditor")
		{
			return;
		}
		if(!m_unloadOnDestroy)
		{
			spriteReference.Unload();
		}
	}
	
	private void OnDestroy()
	{
		if (SceneManager.GetActiveScene().name == "LannodexLevelEditor")
		{
			return;
		}
		if(m_unloadOnDestroy)
		{
			spriteReference.Unload();
		}
	}
}
