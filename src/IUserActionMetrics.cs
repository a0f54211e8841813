/*
 * Two counters measuring a user's rate of actions.
 */
using Carbon.Core.Metrics;

namespace Carbon.Simulation
{
    public interface IUserActionMetrics
    {
        Counter UserAPM { get; }
        Counter UserEAPM { get; }
    }
}
