// Stands in for the absent engine: hands out positive random values for debug IDs, from a fixed seed so runs repeat.
namespace Carbon.Core
{
    public static class IDFactory
    {
        private const int kSeed = 0x5EED;

        private static readonly System.Random sRandom = new System.Random(kSeed);

        public static int GetRandomValue()
        {
            lock (sRandom)
            {
                return sRandom.Next(1, int.MaxValue);
            }
        }
    }
}
