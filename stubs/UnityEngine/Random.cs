// Stand-in for the Unity engine: Random, a seedable deterministic generator (xorshift32). Written from the project's callers; not Unity's code.
namespace UnityEngine
{
    public static class Random
    {
        private const int DefaultSeed = 12345;
        private static uint sState = SeedState(DefaultSeed);

        // Tests call this to make the game's random choices repeatable.
        internal static void Seed(int seed)
        {
            sState = SeedState(seed);
        }

        internal static void Reset()
        {
            Seed(DefaultSeed);
        }

        // Returns an int in [min, max); min when the range is empty; in (max, min] when max < min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (maxExclusive > minInclusive)
            {
                long span = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + (long)(Next() % (ulong)span));
            }
            long back = (long)minInclusive - maxExclusive;
            return (int)(minInclusive - (long)(Next() % (ulong)back));
        }

        // Returns a float in [min, max], both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = (Next() >> 8) / 16777215f;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        private static uint SeedState(int seed)
        {
            // Spread the seed bits so that nearby seeds give unrelated sequences; the state must not be zero.
            uint s = (uint)seed * 2654435761u ^ 0x9E3779B9u;
            s ^= s >> 16;
            s *= 0x85EBCA6Bu;
            s ^= s >> 13;
            return s == 0u ? 0x6D2B79F5u : s;
        }

        private static uint Next()
        {
            uint s = sState;
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            sState = s;
            return s;
        }
    }
}
