// Stands in for the absent engine: temporary; replaced by the numerics part at merge (only what Lua's math.random needs).
namespace Carbon.Core.Numerics.Q64
{
    public class Random
    {
        private ulong mState;

        public Random(int seed)
        {
            mState = (ulong)seed * 6364136223846793005UL + 1442695040888963407UL;
        }

        public int Next(int minValue, int maxValue)
        {
            mState = mState * 6364136223846793005UL + 1442695040888963407UL;
            return minValue + (int)((mState >> 33) % (ulong)(maxValue - minValue));
        }
    }
}
