// Stand-in for UnityEngine.Random (Unity core): seeded System.Random, so runs repeat; reset to seed 0 by Host.Reset.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity picks a new seed on each run, but this one always starts from seed 0.
        /// </summary>
        static System.Random s_random = new System.Random(0);

        static Random()
        {
            StandIn.Host.OnReset += () => s_random = new System.Random(0);
        }

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Max is excluded; when max <= min, min is returned.
        public static int Range(int min, int max)
        {
            return max <= min ? min : s_random.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
