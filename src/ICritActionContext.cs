/*
 * Exposes the crit damage amount to code handling a critical action.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public interface ICritActionContext
    {
        Real CritDamageAmount { get; }
    }
}
