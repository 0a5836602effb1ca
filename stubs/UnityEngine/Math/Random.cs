// Stand-in for the Unity engine: Random (headless, for running the game's scripts).
using System;

namespace UnityEngine
{
    // Deterministic generator (xorshift128 seeded through splitmix32). The same seed gives the same
    // sequence, but the numbers are not the ones the real engine produces.
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(1);
        }

        private static uint SplitMix(ref uint x)
        {
            unchecked
            {
                x += 0x9E3779B9u;
                uint z = x;
                z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
                z = (z ^ (z >> 13)) * 0xC2B2AE35u;
                return z ^ (z >> 16);
            }
        }

        public static void InitState(int seed)
        {
            uint x = unchecked((uint)seed);
            s0 = SplitMix(ref x);
            s1 = SplitMix(ref x);
            s2 = SplitMix(ref x);
            s3 = SplitMix(ref x);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1; // xorshift must not start from all zeros
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Uniform in [0, 1], both ends included (23-bit resolution).
        public static float value => (NextUInt() >> 9) / 8388607f;

        // min <= result <= max (both included).
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            float r = minInclusive + (maxInclusive - minInclusive) * t;
            float lo = Math.Min(minInclusive, maxInclusive);
            float hi = Math.Max(minInclusive, maxInclusive);
            if (r < lo) r = lo;
            else if (r > hi) r = hi;
            return r;
        }

        // min <= result < max; returns min when max <= min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            ulong span = (ulong)((long)maxExclusive - minInclusive);
            ulong pick = ((ulong)NextUInt() * span) >> 32;
            return (int)(minInclusive + (long)pick);
        }
    }
}
