// Modifier keys held this frame (either side of the keyboard).
using UnityEngine;

public static class InputHelper
{
	public static bool Shift
	{
		get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
	}

	public static bool Ctrl
	{
		get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
	}
}
