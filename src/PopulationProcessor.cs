using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Entities;
using Carbon.Entities.Factory;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Counts each commander's units in its population inventory (a unit takes the population its
    /// blueprint gives it, up to the inventory's cap), both every process pass and when commander
    /// ownership or a commander's lifetime changes.
    /// </summary>
    public sealed class PopulationProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        #region Fields

        private static readonly Name sNoOpName = new Name("PopulationComponentAttachedEvent");
        
        private IEventBroadcaster mEventBroadcaster;
        private InventoryAttributes mPopulationInventoryAttributes;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// The units of the commander counted last (GetUnits fills it anew each time).
        /// </summary>
        private readonly Collection<Entity<Sim>> mUnits = new Collection<Entity<Sim>>();

        #endregion Fields
        
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);
            mEntityProcess = entityProcess;
            mEventBroadcaster = entityProcess;
            PopulationComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // A commander made (and in its team) is this version's spawned stage of a commander:
            // CommanderCreatedEvent routes it to OnEntityLifetimeStageEvent.
            mEventBroadcaster.AddHandler<CommanderCreatedEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            
            mEventBroadcaster.AddHandler<CommanderOwnershipChangedEvent<Sim>>(this.OnCommanderOwnershipChangedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Null-conditional because OnInitialize may never have run, leaving the broadcaster
            // unset.
            mEventBroadcaster?.RemoveHandler<CommanderCreatedEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            mEventBroadcaster?.RemoveHandler<CommanderOwnershipChangedEvent<Sim>>(this.OnCommanderOwnershipChangedEvent);
            PopulationComponent.ShutdownPooledComponentID();
            
            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Each pass every commander's population is counted anew from the units it owns now.
            foreach (Entity<Sim> commander in entityProcess.EntitySystem.Query().HasAll<Commander<Sim>>())
            {
                this.CountPopulation(commander);
            }
        }

        /// <summary>
        /// The commander's population inventory is set to nothing, then each of its units appends
        /// its population.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CountPopulation(Entity<Sim> commander)
        {
            Inventory inventory = StoreHelper<Sim>.GetInventoryForEntity(commander, mPopulationInventoryAttributes);
            if (inventory == null)
            {
                return;
            }

            inventory.SetCurrentAmount(Real.Zero);
            foreach (Entity<Sim> entity in this.GetUnits(commander))
            {
                TransactionOperator transactionOperator = TransactionOperator.Append;
                this.UpdatePopulation(entity, entity.GetComponent<PopulationComponent>(), transactionOperator);
            }
        }

        /// <summary>
        /// The living entities with a population that the commander owns, in id order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<Entity<Sim>> GetUnits(Entity<Sim> commander)
        {
            mUnits.Clear();
            foreach (Entity<Sim> entity in mEntityProcess.EntitySystem.Query().HasAll<PopulationComponent>())
            {
                if (CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity) == commander && !EntityLifetimeHelper.IsEntityDead(entity))
                {
                    mUnits.Add(entity);
                }
            }
            return mUnits;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePopulation(Entity<Sim> entity, PopulationComponent populationComponent, TransactionOperator transactionOperator)
        {
            // Failures are logged rather than rethrown so one bad entity does not stop the rest;
            // DoProcess calls this again on the next pass.
            const string error = "Catching {0} when updating population. Fix source of error - " +
                                 "should not ever happen. Will retry next cycle!";
            try
            {
                // The unit counts in its commander's population inventory.
                Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
                Inventory inventory = StoreHelper<Sim>.GetInventoryForEntity(commander, mPopulationInventoryAttributes);
                
                // Buildable population
                Real population = populationComponent.Attributes != null ? populationComponent.Attributes.Amount : 0;
                
                if (inventory == null)
                {
                    LogChannel.Logger.Assert(inventory != null,
                        "Counting the population of {0} without its commander's population inventory!",
                        entity);
                    return;
                }

                // AI players are skipped here; a commander that is no AI player's counts, so
                // entities of a human or observer commander take their population.
                if (!(commander.GetComponent<Commander<Sim>>()?.PlayerType == PlayerType.AI))
                {
                    // The unit takes its population: appended (taken away for Remove), the
                    // inventory keeping the count within its cap.
                    inventory.AddAmount(transactionOperator == TransactionOperator.Remove ? -population : population);
                }
            }
            catch (Exception exception)
            {
                LogChannel.Logger.Error(error, exception);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPopulationComponentAttachedEvent(PopulationComponentAttachedEvent ev)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCommanderOwnershipChangedEvent(CommanderOwnershipChangedEvent<Sim> ev)
        {
            // The new owner counts its units anew, the entity now among them, and the old owner
            // its own without it.
            this.CountPopulation(ev.NewCommander);
            this.CountPopulation(ev.OldCommander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(CommanderCreatedEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.CreatedEntityCommander;
            // A spawning commander triggers a count of every commander's population, not only
            // its own.
            if (entity.Has<Commander<Sim>>())
            {
                foreach (Entity<Sim> commander in mEntityProcess.EntitySystem.Query().HasAll<Commander<Sim>>())
                {
                    this.CountPopulation(commander);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            // A null service leaves the previous bindings in place.
            if (service == null)
            {
                return;
            }
			
            mPopulationInventoryAttributes = service.PrimaryPopulationInventory?.Resolved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            if (service == null)
            {
                return;
            }
			
            mPopulationInventoryAttributes = null;
        }

        #endregion
    }
}
