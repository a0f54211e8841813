/*
 * Metrics of the sim controller: buffer contiguity and delta range, ticks missed in presentation
 * and recovery, and network and presentation stall counts.
 */
using Carbon.Core.Metrics;

namespace Carbon.Simulation
{
    public interface ISimControllerMetrics
    {
        Measure SimControllerBufferContiguity { get; }

        Measure SimControllerMinBufferDelta { get; }
        Measure SimControllerMaxBufferDelta { get; }

        Measure SimControllerTicksMissedPres { get; }

        Measure SimControllerTicksMissedRecovery { get; }

        Counter SimControllerStallsNet { get; }
        Counter SimControllerStallPres { get; }
    }
}
