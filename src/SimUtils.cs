/*
 * Finds the commander entity that owns a given entity: an entity that carries a Commander
 * component is its own answer, and any other entity is passed to CommanderOwnershipHelper. The int
 * overload reuses that lookup and keeps the result only when its Id matches the given player
 * index.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The player entity of an entity: its commander.
    /// </summary>
    public static class SimUtils
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetPlayerEntityEntity(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // An invalid entity returns None before the helper is consulted.
            if (!entity.IsValid)
            {
                return Entity<Sim>.None;
            }
            return entity.HasComponent<Commander<Sim>>() ? entity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetPlayerEntityEntity(Entity<Sim> entity, int playerIndex)
        {
            // null is passed because the first overload never reads entityProcess.
            Entity<Sim> commander = GetPlayerEntityEntity(entity, null);
            // Example: if the commander's Id is 3 and playerIndex is 2, the result is None; an
            // invalid commander is also None.
            return commander.IsValid && commander.Id == playerIndex ? commander : Entity<Sim>.None;
        }
    }
}
