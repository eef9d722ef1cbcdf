/*
 * Pooled pop effects implement this to receive the transform they should target.
 */
using QuameVio.Core;
using UnityEngine;

public interface IPopEffectPoolable
{
    void InitTarget(Transform targetTransform);
}
