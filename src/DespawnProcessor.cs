/*
 * Defers entity despawning to the processor's own pass. TriggerEntityDespawnEvent handlers only
 * queue the entity in a scratchpad, and DoProcess later despawns everything queued through the
 * stored entity process and empties the queue. OnInitialize must run before any event arrives,
 * since it creates the scratchpad and subscribes the handler; OnShutdown unsubscribes and drops
 * both references.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Compute.Executor;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class DespawnProcessor : SimProcessorBase {
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// Holds the entities waiting for the next DoProcess, in arrival order. It is not
        /// de-duplicated, so an entity posted twice is handed to DespawnEntity twice.
        /// </summary>
        Collection<Entity<Sim>> mEntitiesToDespawnScratchpad;
        readonly Action<Entity<Sim>> mAddEntityToDespawnScratchpadDelegate;

        public DespawnProcessor() {
            mAddEntityToDespawnScratchpadDelegate = AddEntityToDespawnScratchpad;
        }

        [MethodImpl(AggressiveInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            // Kept because DespawnAndClearScratchpad receives no process argument and despawns
            // through this field.
            mEntityProcess = entityProcess;
            mEntitiesToDespawnScratchpad = new Collection<Entity<Sim>>();

            entityProcess.AddHandler<TriggerEntityDespawnEvent>(TriggerEntityDespawnEventHandler);
        }

        [MethodImpl(AggressiveInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            entityProcess.RemoveHandler<TriggerEntityDespawnEvent>(TriggerEntityDespawnEventHandler);

            mEntityProcess = null;
            // Any entities still queued here are dropped without being despawned.
            mEntitiesToDespawnScratchpad = null;
        }

        [MethodImpl(AggressiveInlining)]
        void TriggerEntityDespawnEventHandler(TriggerEntityDespawnEvent ev) {
            AddEntityToDespawnScratchpad(ev.EntityToDespawn);
        }

        [MethodImpl(AggressiveInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // With an empty scratchpad this does nothing but the Clear.
            DespawnAndClearScratchpad();
        }

        [MethodImpl(AggressiveInlining)]
        void AddEntityToDespawnScratchpad(Entity<Sim> entity) {
            mEntitiesToDespawnScratchpad.Add(entity);
        }
        
        //Assumes this is called from a single threaded context
        [MethodImpl(AggressiveInlining)]
        void DespawnAndClearScratchpad() {
            // The batch is despawned in queue order. Clearing comes after, so a failing despawn
            // leaves the batch queued.
            foreach (Entity<Sim> entity in mEntitiesToDespawnScratchpad)
            {
                mEntityProcess.DespawnEntity(entity);
            }
            mEntitiesToDespawnScratchpad.Clear();
        }
    }
}
