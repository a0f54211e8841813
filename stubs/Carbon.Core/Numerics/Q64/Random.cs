// Stands in for the absent engine: seeded deterministic generator (xorshift64*), the same sequence on every machine.
namespace Carbon.Core.Numerics.Q64
{
    using System;

    public sealed class Random
    {
        private ulong mState;

        public Random()
            : this(0)
        {
        }

        public Random(int seed)
        {
            Seed((uint)seed);
        }

        // One stream per lifetime stage of the same seed.
        public Random(int seed, Enum stage)
        {
            Seed(((ulong)(uint)seed << 32) ^ (ulong)System.Convert.ToInt64(stage));
        }

        private void Seed(ulong seed)
        {
            // SplitMix64 scramble, so nearby seeds give unrelated streams; the state must not be zero.
            ulong z = seed + 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            z ^= z >> 31;
            mState = z == 0 ? 0x9E3779B97F4A7C15UL : z;
        }

        private ulong NextBits()
        {
            mState ^= mState >> 12;
            mState ^= mState << 25;
            mState ^= mState >> 27;
            return mState * 0x2545F4914F6CDD1DUL;
        }

        public int Next() => (int)(NextBits() >> 33);

        // In [0, max).
        public int Next(int max) => max <= 0 ? 0 : (int)((NextBits() >> 32) * (ulong)max >> 32);

        // In [min, max).
        public int Next(int min, int max) => min + Next(max - min);

        // In [0, 1).
        public Real NextReal() => Real.FromRawValue((long)(NextBits() >> 32));
    }
}
