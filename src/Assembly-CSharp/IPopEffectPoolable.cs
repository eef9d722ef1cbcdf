// using QuameVio.Core; (no such namespace in this game)
using UnityEngine;

public interface IPopEffectPoolable
{
    void InitTarget(Transform targetTransform);
}
