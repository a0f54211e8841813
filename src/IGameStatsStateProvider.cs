/*
 * Tries to find a stat's state by its Suid, returning false when there is none.
 */
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public interface IGameStatsStateProvider
    {
        bool TryGetStatState(Suid statID, out StatStateBase statState);
    }
}
