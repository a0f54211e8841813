using Carbon.Core.Metrics;

namespace Carbon.Simulation
{
    public interface ISimulationMetrics
    {
        Measure SimulationIdleMS { get; }
        Measure SimulationProcessMS { get; }

        /// <summary>
        /// Number of components allocated, kept as a simulation metric.
        /// </summary>
        Measure SimComponentAllocations { get; }
    }
}
