// Stand-in for the UI effect components BetterOutline and GradientColor (global namespace): no drawing; they hold their colours.
using UnityEngine;

public class BetterOutline : MonoBehaviour
{
    public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
}

public class GradientColor : MonoBehaviour
{
    public Color firstColor = Color.white;
    public Color secondColor = Color.black;
}
