// Stands in for the absent engine: hands out pseudo-random draws from the simulation's seeded generator.

namespace Carbon.Core.Utility.Distribution
{
    public sealed class PseudoRandomDistributor
    {
        private readonly Carbon.Core.Numerics.Q64.Random mRandom;

        public PseudoRandomDistributor(Carbon.Core.Numerics.Q64.Random random)
        {
            mRandom = random;
        }
    }
}
