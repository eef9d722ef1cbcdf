using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public static class SortOrderTransformExtensions
    {
        /// <summary>
        /// The transform and all its descendants, ordered by the sorting order of their renderers (draw order);
        /// transforms without a renderer count as order 0. Equal orders keep hierarchy order.
        /// </summary>
        public static List<Transform> GetTransformsInSortOrder(this Transform root)
        {
            return root.GetComponentsInChildren<Transform>(true)
                .OrderBy(t =>
                {
                    var renderer = t.GetComponent<Renderer>();
                    return renderer != null ? renderer.sortingOrder : 0;
                })
                .ToList();
        }
    }
}
