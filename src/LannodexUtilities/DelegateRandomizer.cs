/*
 * Collects actions, then runs them all once in shuffled order and empties the list.
 */
using System;
using System.Collections.Generic;

public class DelegateRandomizer
{
	private List<Action> randomizedActions = new List<Action>();
	
	public DelegateRandomizer()
	{
	    
	}
	
	public void Add(Action toRandomizerList)
	{
		randomizedActions.Add(toRandomizerList);
	}
	
	public void RunRandomlyAndClear()
	{
		// Each slot swaps with a slot drawn uniformly from the whole list; null actions are later
		// skipped rather than invoked.
		for(int i = 0; i < randomizedActions.Count; i++)
		{
			int j = UnityEngine.Random.Range(0, randomizedActions.Count);
			
			if(j == i)
			{
				continue;
			}
			
			Action temp = randomizedActions[i];
			randomizedActions[i] = randomizedActions[j];
			randomizedActions[j] = temp;
		}
		
		for(int i = 0; i < randomizedActions.Count; i++)
		{
			if (randomizedActions[i] != null)
			{
				randomizedActions[i].Invoke();
			}
		}
		
		randomizedActions.Clear();
	}
}
