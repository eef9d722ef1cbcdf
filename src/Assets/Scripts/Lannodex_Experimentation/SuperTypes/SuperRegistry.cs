/// <summary>
/// Holds the string names of the super bubble types as constants.
/// </summary>
public class SuperType
{
	public const string none = "None";
	public const string north = "North";
	public const string bomb = "Bomb";
	public const string vSplit = "V Split";
	public const string bounce = "Bounce";
}
