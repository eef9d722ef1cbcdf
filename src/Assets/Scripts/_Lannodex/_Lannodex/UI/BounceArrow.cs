using UnityEngine;
using System.Collections;

public class BounceArrow : MonoBehaviour 
{
	void Start()
	{
		// Bounce continuously
		Hashtable habAnimation = new Hashtable();
		habAnimation.Add("amount", new Vector3(0, 0.6f, 0));
		habAnimation.Add("space", Space.Self);
		habAnimation.Add("time", 0.5f);
		habAnimation.Add("loopType", iTween.LoopType.pingPong);
		habAnimation.Add("easeType", iTween.EaseType.linear);
		iTween.MoveBy(gameObject, habAnimation);
	}

	void Update () 
	{
	}
}
