/*
 * Each physics step, while base layer 0 is not transitioning and sits in the state named "Empty",
 * picks a weighted random idle index. It writes that index to the Animator's "WhichIdle" integer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class TrappedMivilinAnimationController : MonoBehaviour
	{
		[SerializeField]
		private Animator m_trappedMivilinAnimator;
		[SerializeField]
		private List<int> idleWeights;

		void FixedUpdate()
		{
			if (m_trappedMivilinAnimator && !m_trappedMivilinAnimator.IsInTransition(0))
			{
				if (m_trappedMivilinAnimator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
				{
					m_trappedMivilinAnimator.SetInteger("WhichIdle", GetRandomWeightedIndex());
				}
			}
		}

		/// <summary>
		/// Returns i with probability idleWeights[i]/sum. For example, with weights {1,3}, random
		/// is 0..3: 0 returns 0 and 1 to 3 return 1. An empty list returns 0.
		/// </summary>
		private int GetRandomWeightedIndex()
		{
			int weightSum = 0;
			int count = idleWeights.Count;
			for (int i = 0; i < count; i++)
			{
				weightSum += idleWeights[i];
			}

			int index = 0;
			// The int overload of Random.Range excludes the maximum, so random is always below
			// weightSum.
			float random = Random.Range(0, weightSum);

			for (int i = 0; i < count; i++)
			{
				index += idleWeights[i];
				if (random < index)
				{
					return i;
				}
			}
			return 0;
		}
	}
}
