/*
 * Starts an endless up-and-down iTween motion on this object once, and does nothing per frame.
 */
using UnityEngine;
using System.Collections;

public class BounceArrow : MonoBehaviour 
{
	void Start()
	{
		// Bounce continuously
		Hashtable bounceAnimation = new Hashtable();
		// It rises 0.6 local units in 0.5 seconds, then pingPong reverses it.
		bounceAnimation.Add("amount", new Vector3(0, 0.6f, 0));
		bounceAnimation.Add("space", Space.Self);
		bounceAnimation.Add("time", 0.5f);
		bounceAnimation.Add("loopType", iTween.LoopType.pingPong);
		bounceAnimation.Add("easeType", iTween.EaseType.linear);
		iTween.MoveBy(gameObject, bounceAnimation);
	}

	void Update () 
	{
	}
}
