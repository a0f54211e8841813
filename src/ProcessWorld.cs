/*
 * Exposes an entity process as a world, made of its entity system and its deferrals. The entity
 * and creation-payload types are fixed by the wrapped process.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// The entity process as the world the AI's infrastructure names: its entities (queries and
    /// singletons) and its deferrals.
    /// </summary>
    public sealed class ProcessWorld<TEntity, TCreationPayload> where TEntity : EntityType where TCreationPayload : struct, IParentProvider<TEntity>
    {
        private readonly EntityProcess<TEntity, TCreationPayload> mEntityProcess;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProcessWorld(EntityProcess<TEntity, TCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        /// <summary>
        /// Builds a new WorldEntities wrapper over the process's entity system on every access.
        /// </summary>
        public WorldEntities<TEntity> Entities => new WorldEntities<TEntity>(mEntityProcess.EntitySystem);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Deferral CreateDeferral()
        {
            // Each call returns a separate new deferral.
            return new Deferral();
        }
    }
}
