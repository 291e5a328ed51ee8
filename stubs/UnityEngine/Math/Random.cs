// Stand-in for the Unity engine: Random, one shared generator that InitState(seed) makes deterministic.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _generator = new System.Random();

        public static void InitState(int seed)
        {
            _generator = new System.Random(seed);
        }

        // Inclusive of 0 and 1, as in Unity.
        public static float value => (float)(_generator.Next(0x1000001) / (double)0x1000000);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return _generator.Next(minInclusive, maxExclusive);
            }
            // Unity returns a value from (max, min] when the bounds are swapped, and min when they are equal.
            return minInclusive > maxExclusive ? _generator.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
