/// <summary>
/// Holds one static setter taking a bool; its empty body makes calls have no effect.
/// </summary>
public class UnityFacebookExtrasManager
{
	public static void SetNativeAppValue(bool tempVal)
	{
	}
}
