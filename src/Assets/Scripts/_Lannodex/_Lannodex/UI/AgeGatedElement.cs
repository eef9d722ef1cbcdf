/*
 * Hides its own GameObject once the player's age is set and under thirteen.
 */
using UnityEngine;

public class AgeGatedElement : MonoBehaviour 
{
	void Update()
	{
		if(CoppaCompliance.ageSet && CoppaCompliance.underThirteen)
		{
			gameObject.SetActive(false);
		}
	}
}
