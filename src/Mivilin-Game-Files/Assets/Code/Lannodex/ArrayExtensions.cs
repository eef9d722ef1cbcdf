/*
 * Adds an in-place array shuffle driven by UnityEngine.Random.
 */
namespace QuameVio.BubbleShooter
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Shuffles the array in place (Fisher-Yates).
        /// </summary>
        public static void Randomize<T>(this T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                // Int Range excludes its upper bound, so j spans 0 to i inclusive.
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }
    }
}
