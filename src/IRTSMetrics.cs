/*
 * Metrics for the counts of visible and total entities.
 */
using Carbon.Core.Metrics;

namespace Carbon.Simulation
{
    public interface IRTSMetrics
    {
        Measure VisibleEntities { get; }
        Measure TotalEntities { get; }
    }
}
