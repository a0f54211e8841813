using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Read-only view of where the simulation is in time.
    /// </summary>
    public interface IFrameController
    {
        /// <summary>
        /// The frame that is current, which may be ahead of the last frame fully processed.
        /// </summary>
        SimFrameNumber CurrentSimFrame { get; }
        SimFrameNumber LastProcessedSimFrame { get; }
        Real TicksPerSecond { get; }
    }
}
