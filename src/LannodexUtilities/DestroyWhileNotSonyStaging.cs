/*
 * Unconditionally destroys its own GameObject during Awake, before Start.
 */
using UnityEngine;

namespace QuameVio.Lannodex.Utility
{
	public class DestroyIfNotSonyStaging : MonoBehaviour
	{	
		private void Awake()
		{
				Destroy(gameObject);
		}	
	}
}
