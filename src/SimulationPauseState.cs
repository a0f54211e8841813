/*
 * Callback for pause changes: the new state and whether the change was local.
 */
namespace Carbon.Simulation
{
    public delegate void SimulationPauseState(bool pauseState, bool isLocal);
}
