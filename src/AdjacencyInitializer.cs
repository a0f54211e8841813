/*
 * Builds the blueprint initializer that gives an entity its AdjacencyComponent and then posts
 * AdjacencyComponentAttachedEvent, which is how AdjacencyProcessor learns to track the entity.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class AdjacencyInitializer
    {
        /// <summary>
        /// The assert fires only in debug builds; in release, a wrong element type fails at the
        /// cast below with an InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            Debug.Assert(attributes is AdjacencyAttributes);

            AdjacencyAttributes adjacencyAttributes = (AdjacencyAttributes)attributes;

            entity.Attach(AdjacencyComponent.Reserve(adjacencyAttributes));

            entityProcess.Post(AdjacencyComponentAttachedEvent<Sim>.GetEvent(entity));
        }

        /// <summary>
        /// The returned delegate captures entityProcess, so the event is posted to the same process
        /// each time it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            return (entity, attributes, entityBlueprint) => Initializer(entityProcess, entity, attributes, entityBlueprint);
        }
    } // End of AdjacencyInitializer class
} // End of Carbon.Simulation namespace
