/*
 * Detects repeated circles drawn with one finger or the held left mouse button. Each frame
 * isGestureDone samples pointer positions, checks the sampled path for a closed loop without sharp
 * turns and counts such loops. On the frame the count reaches numOfCircleToActivate, Update plays
 * a sound sequence, marks the saved player data as a tester, saves it and sends an analytics
 * event, once per component instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CircleGestureDetector : MonoBehaviour 
{
	public int numOfCircleToActivate = 15;
	
	[SerializeField] private AudioClip m_cheatActiveClip;
	
	private List<Vector2> gestureDetector = new List<Vector2>();
	
	private Vector2 gestureSum = Vector2.zero;
	private float gestureLength;
	private int gestureCount = 0;
	
	private bool isProcessed = false;
	
	private void Update() 
	{
		if(!isProcessed && isGestureDone())
		{
			StartCoroutine(PlaySoundEffectSequence());
			
			QuameVio.Lannodex.LannodexSaveService.Instance.playerData.isTester = true;
			QuameVio.Lannodex.LannodexSaveService.Instance.Save(false);	
			
			var parameters = new Dictionary<string,object>();
			parameters.Add("isTester",true);
			
			Sony.Analytics.Custom_Event("userStats",parameters);	
			
			isProcessed = true;
		}
	}
	
	private bool isGestureDone()
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Lifting the finger clears the points but keeps the loop count; a second finger, or
			// none, resets both.
			if(Input.touches.Length != 1)
			{
				gestureDetector.Clear();
				gestureCount = 0;
			}
			else
			{
				if(Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
				{
					gestureDetector.Clear();
				}
				else if(Input.touches[0].phase == TouchPhase.Moved)
				{
					Vector2 newPos = Input.touches[0].position;
					
					// A point is kept only if it is more than 10 pixels from the last kept one, so
					// a still pointer adds nothing.
					if(gestureDetector.Count == 0 || (newPos - gestureDetector[gestureDetector.Count-1]).magnitude > 10.0f)
					{
						gestureDetector.Add(newPos);
					}
				}
			}
		}
		else
		{
			if(Input.GetMouseButtonUp(0))
			{
				gestureDetector.Clear();
				gestureCount = 0;
			}
			else if(Input.GetMouseButton(0))
			{
				Vector2 newPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				
				if(gestureDetector.Count == 0 || (newPos - gestureDetector[gestureDetector.Count-1]).magnitude > 10.0f)
				{
					gestureDetector.Add(newPos);
				}
			}
		}
		
		if(gestureDetector.Count < 10)
		{
			return false;
		}
		
		gestureSum = Vector2.zero;
		gestureLength = 0;
		Vector2 prevDelta = Vector2.zero;
		
		// Sums segment vectors and lengths, leaving out the final segment. A turn of more than 90
		// degrees between consecutive segments (negative dot product) resets everything; the first
		// segment compares against zero, so it never fails.
		for(int i = 0; i < gestureDetector.Count - 2; i++)
		{
			Vector2 delta = gestureDetector[i+1] - gestureDetector[i];
			float deltaMag = delta.magnitude;
			gestureSum += delta;
			gestureLength += deltaMag;
			float dot = Vector2.Dot(delta, prevDelta);
			
			if(dot < 0f)
			{
				gestureDetector.Clear();
				gestureCount = 0;
				return false;
			}
			
			prevDelta = delta;
		}
		
		// Example: a 1920x1080 screen gives 750, so a loop counts when its path exceeds 750 pixels
		// while start and end lie within 375 (integer halving).
		int gestureThreshold = (Screen.width + Screen.height)/4;
		
		if(gestureLength > gestureThreshold && gestureSum.magnitude < gestureThreshold / 2)
		{
			gestureDetector.Clear();
			gestureCount++;
			
			if(gestureCount >= numOfCircleToActivate)
			{
				return true;
			}
		}
		
		return false;
	}
	
	private IEnumerator PlaySoundEffectSequence()
	{
		AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
		yield return new WaitForSeconds(0.3f);
		AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
		yield return new WaitForSeconds(0.2f);
		AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
		yield return new WaitForSeconds(0.1f);
		AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
		yield return new WaitForSeconds(0.1f);
		AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
	}
}
