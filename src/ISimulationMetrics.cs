/*
 * Simulation metrics: idle and processing milliseconds and component allocations, plus hooks for
 * frame totals and tick time.
 */
using Carbon.Core.Metrics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public interface ISimulationMetrics
    {
        Measure SimulationIdleMS { get; }
        Measure SimulationProcessMS { get; }

        Measure SimComponentAllocations { get; }

        void TrackTotalSimFrames(long frames);
        void TrackTickTime(Real ticks);
    }
}
