using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public interface ISimController
    {
        /// <summary>
        /// Raised once per tick attempt with its result, including ticks that stalled.
        /// </summary>
        event SimTickResult Ticked;

        /// <summary> Indicates a change in the Simulation Pause State.
        ///    pauseState: Pause state of the simulation.
        ///    isLocal: True if triggered locally.
        /// </summary>
        event SimulationPauseState OnSimulationPauseStateChanged;

        /// <summary>
        /// Setting Paused changes the pause state and raises OnSimulationPauseStateChanged.
        /// </summary>
        bool Paused { get; set; }
        /// <summary>
        /// Stalled is separate from Paused: the simulation is waiting on input or presentation
        /// rather than being paused.
        /// </summary>
        bool Stalled { get; }

        IEventReceiver SimEventSystem { get; }

        /// <summary>
        /// Write-only scale for simulation speed.
        /// </summary>
        float TimeScale { set; }
    }
}
