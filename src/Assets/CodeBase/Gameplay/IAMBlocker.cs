/*
 * Global toggle for a full-screen image that persists across scene loads, reached through static
 * Enable and Disable calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAMBlocker : MonoBehaviour
{
	[SerializeField]
	private Image blockerImage;

	private static IAMBlocker instance;

	private void Awake()
	{
		// The most recently awakened instance replaces any earlier one.
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public static void Enable()
	{
		if (instance == null)
		{
			LogIt.Error("InputBlocker", "Enable null instance");
			return;
		}

		if (instance.blockerImage == null)
		{
			LogIt.Error("InputBlocker", "Enable null blockerImage");
			return;
		}

		instance.blockerImage.enabled = true;
	}

	public static void Disable()
	{
		if (instance == null)
		{
			LogIt.Error("InputBlocker", "Disable null instance");
			return;
		}

		if (instance.blockerImage == null)
		{
			LogIt.Error("InputBlocker", "Disable null blockerImage");
			return;
		}

		instance.blockerImage.enabled = false;
	}
}
