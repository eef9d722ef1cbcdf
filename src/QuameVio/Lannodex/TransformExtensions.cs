// Point conversions between a transform's space and world space that ignore the transform's scale (position and
// rotation only), so placemat tile positions stay the same however the placemat is scaled.
using UnityEngine;

namespace QuameVio.Lannodex
{
	public static class TransformExtensions
	{
		public static Vector3 TransformPointUnscaled(this Transform transform, Vector3 localPoint)
		{
			return transform.position + transform.rotation * localPoint;
		}

		public static Vector3 InverseTransformPointUnscaled(this Transform transform, Vector3 worldPoint)
		{
			// Inverse of TransformPointUnscaled: subtract the position first, then undo the
			// rotation, so a round trip returns the original local point.
			return Quaternion.Inverse(transform.rotation) * (worldPoint - transform.position);
		}
	}
}
