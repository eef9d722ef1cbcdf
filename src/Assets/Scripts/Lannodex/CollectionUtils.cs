// List helpers of Json.NET's Newtonsoft.Json.Utilities.CollectionUtils, which the Unity build of Json.NET made public:
// add items that the list does not hold yet.
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    public static class CollectionUtils
    {
        /// Adds value unless the list already contains it; true when it was added.
        public static bool AddDistinct<T>(this IList<T> list, T value)
        {
            if (list.Contains(value))
            {
                return false;
            }

            list.Add(value);
            return true;
        }

        /// Adds each value the list does not contain yet; true when all were added.
        public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> values)
        {
            bool allAdded = true;
            foreach (T value in values)
            {
                if (!list.AddDistinct(value))
                {
                    allAdded = false;
                }
            }

            return allAdded;
        }
    }
}
