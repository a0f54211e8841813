/*
 * Delegate signatures for a player's commander leaving a match and for stopping the game.
 */
using global::Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public delegate void SimPlayerLeftMatch(Entity<Sim> playerCommander);
    public delegate void SimulationStopGame();
}
