using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A repulsor source together with the time it was recorded.
    /// </summary>
    public struct RepulsorSource
    {
        public Real Timestamp;
        public Target<Sim> Source;
    }
}
