/*
 * Sight test from a position: whether an entity passes for a given sight range.
 */
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public interface ISightSimPredicate
    {
        Vector2 Position { get; }
        bool Invoke(Entity<Sim> entity, Real sightRange);
    }
}
