/*
 * Tweens local scale to 1.5 times the scale captured in Awake, or back to it, over 0.33 seconds;
 * each call cancels the running tween and starts from the current scale.
 */
using UnityEngine;
using System.Collections;

public class BigSmallScaler : MonoBehaviour
{	
	public Vector3 OriginalScale { get; private set; }
		
	private void Awake()
	{
		OriginalScale = transform.localScale;
	}
		
	public void Big()
	{
		StopAllCoroutines();
		StartCoroutine(ScaleRoutine(transform,1.5f * OriginalScale,0.33f));	
	}
	
	public void Small()
	{	
		StopAllCoroutines();
		StartCoroutine(ScaleRoutine(transform,OriginalScale,0.33f));	
	}
	
	private IEnumerator ScaleRoutine(Transform toScale, Vector3 targetScale, float totalTime)
	{ 		
		Vector3 startScale = toScale.localScale;
		float elapsedTime = 0.0f;

		while (elapsedTime < totalTime)
		{
			elapsedTime += Time.deltaTime;
			float lerpValue = Interpolate.EaseOutQuad(0.0f,1.0f,elapsedTime,totalTime);
			toScale.localScale= Vector3.Lerp(startScale, targetScale, lerpValue);
			
			yield return null;
		}
		
		// After one more frame, snap exactly onto the target regardless of where the last eased
		// step landed.
		yield return null;
		toScale.localScale = targetScale;
	}
}
