using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Services;
using Carbon.Entities;
using Carbon.Entities.Factory;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Recomputes population attributes and refund costs for entities, both every process pass and
    /// when commander ownership, strategy elements or lifetime stages change.
    /// </summary>
    public sealed class PopulationProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        #region Fields

        private static readonly Name sNoOpName = new Name("PopulationComponentAttachedEvent");
        
        private IEventBroadcaster mEventBroadcaster;
        private InventoryAttributes mPopulationInventoryAttributes;

        #endregion Fields
        
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            EntityLifetimePolicy<Sim> policy = entityProcess.EntityManager.EntityLifetimePolicy;
            // Registration for both stages is what routes lifetime events to
            // OnEntityLifetimeStageEvent.
            policy.Register(Lifetime.SpawnedOrInitial, this);
            policy.Register(Lifetime.CleanedUpOrRestored, this);
            
            GameEvents gameEvents = ((Sim) entityProcess.EntityManager.EntityContext).GameEvents;
            gameEvents.CommanderOwnershipChanged.Subscribe(this.OnCommanderOwnershipChangedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Null-conditional because Bind may never have run with a non-null service, leaving
            // the broadcaster unset.
            mEventBroadcaster?.UnsubscribeAll(this);
            
            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            while(entityProcess.NextPopulationComponentEntity(out Entity<Sim> entity, out PopulationComponent population))
            {
                TransactionOperator transactionOperator = entityProcess.TransactionManager.GetTransactionOperator(entity);
                this.UpdatePopulation(entity, population, transactionOperator);
            }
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
                // A fresh, ownerless inventory is built each call, so the result depends only on
                // what PopulationGiven writes into it.
                Inventory inventory = new Inventory(
                    Owner.CreateEmpty(),
                    mPopulationInventoryAttributes.InventorySize,
                    this.mPopulationInventoryAttributes.MaximumAllowedWeight,
                    this.SimGame);
                
                // Buildable population
                CarbonFormulas.PopulationGiven(entity, inventory, SimGame);
                
                // An inventory with no slots has its attributes rebuilt from its own weight and
                // size instead of being copied.
                if (inventory.InternalSize < 1)
                {
                    LogChannel.Logger.Assert(inventory.InternalSize < 1,
                        "Replacing PopulationComponent.Attributes on {0} with an empty Inventory!",
                        entity);
                    
                    populationComponent.Attributes = new InventoryAttributes(inventory.Attributes.MaximumAllowedWeight,
                        inventory.Attributes.InventorySize);
                }
                else
                {
                    populationComponent.Attributes = inventory.Attributes;
                }

                // AI players are skipped here; a null player counts as not AI, so entities with no
                // player still get refund costs.
                if (!(entity.GetPlayer()?.IsAISimPlayer ?? false))
                {
                    // Update population refund cost
                    InventoryAttributes attributes = populationComponent.Attributes;
                    // Each slot index is cast to an ItemId, so slot order must match item id
                    // order.
                    for (int inventoryType = 0; inventoryType < attributes.InventorySize; ++inventoryType)
                    {
                        Inventory.ModifyFundsData modifyFundsData =
                            inventory.PayFunds((ItemId)inventoryType, attributes[inventoryType], transactionOperator);
                        inventory.MoveFundsToLootRefund(modifyFundsData, this.SimGame.SimContext.Manager,
                            transactionOperator);
                        
                        // this operation must not lead to a state where we have failed to correctly pair
                        // all population refunds. If this condition occurs, we should print debug logging whenever
                        // entities are created and destroyed (population upkeep + refunds) to know which entity is
                        // causing this issue.
                        if (transactionOperator.FailedToAddPopRefundWhenPayingFunds)
                        {
                            LogChannel.Logger.Error("Failed to pair population refund when paying funds! Entity: {0}", entity);
                        }
                    }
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
            EntityManager<Sim> entityManager = ev.Receiver.ChangeSet.EntityManager;
            // Units may already be gone from the entity manager, so each one is checked before it
            // is updated.
            foreach (Entity<Sim> entity in ev.Receiver.CommanderComponent.Units)
            {
                if (entityManager.HaveEntity(entity))
                {
                    this.UpdatePopulation(entity, entity.GetComponent<PopulationComponent>(), ev.Receiver.GetTransactionOperator());
                }
            }

            // Entities in the construction queue are updated as well, so queued units also follow
            // the new owner.
            foreach (ConstructionQueueSlot constructionQueueEntry in ev.Receiver.CommanderComponent
                .ConstructionQueueComponent)
            {
                Entity<Sim> entity = constructionQueueEntry.Entity;
                if (entityManager.HaveEntity(entity))
                {
                    this.UpdatePopulation(entity, entity.GetComponent<PopulationComponent>(), ev.Receiver.GetTransactionOperator());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.Receiver;
            switch (ev.Stage)
            {
                case Lifetime.SpawnedOrInitial:
                {
                    // A spawning commander triggers an update of every entity that has a
                    // PopulationComponent, not only its own units.
                    if (entity.HasComponent<CommanderComponent>())
                    {
                        EntityList<Sim> entityList =
                            EntityList<Sim>.Create<PopulationComponent>(entity.ChangeSet.EntityManager.EntityContext);
                        foreach (Entity<Sim> commanderDependant in entityList)
                        {
                            TransactionOperator transactionOperator =
                                entity.ChangeSet.EntityManager.TransactionManager
                                    .GetTransactionOperator(commanderDependant);
                            
                            this.UpdatePopulation(commanderDependant,
                                commanderDependant.GetComponent<PopulationComponent>(), transactionOperator);
                        }
                    }
                
                    // Srategy element need to update all other commanders
                    if (entity.HasComponent<StrategyComponent>())
                    {
                        // A strategy entity refreshes the units of every player's commander.
                        foreach (Player player in entity.ChangeSet.EntityManager.EntityContext.Players)
                        {
                            Entity<Sim> commanderEntity = player.CommanderEntity;
                            TransactionOperator transactionOperator =
                                commanderEntity.ChangeSet.EntityManager.TransactionManager
                                    .GetTransactionOperator(commanderEntity);
                            
                            foreach (Entity<Sim> commanderDependant in commanderEntity
                                .GetComponent<CommanderComponent>().Units)
                            {
                                this.UpdatePopulation(commanderDependant,
                                    commanderDependant.GetComponent<PopulationComponent>(), transactionOperator);
                            }
                        }
                    }
                
                    // update population for owned entities like the carbon security operator or ai traffic controller
                    // when an ai strategy element is spawned during match initialization.
                    if (entity.HasComponent<StrategyElementComponent>() && entity.GetPlayer().IsAISimPlayer)
                    {
                        // For AI strategy elements, every entity owned by the strategy's commander
                        // player is updated.
                        Player player = entity.GetStrategyElement().Strategy.Commander.Player;
                        foreach (Entity<Sim> ownedEntity in player.GetOwnedEntities())
                        {
                            TransactionOperator transactionOperator =
                                ownedEntity.ChangeSet.EntityManager.TransactionManager.
                                    GetTransactionOperator(ownedEntity);
                            
                            this.UpdatePopulation(ownedEntity, ownedEntity.GetComponent<PopulationComponent>(), 
                                transactionOperator);
                        }
                    }

                    break;
                }
                // Cleanup only matters for strategy elements; other entities fall through with no
                // work.
                case Lifetime.CleanedUpOrRestored when entity.HasComponent<StrategyElementComponent>():
                {
                    Player owningPlayer = entity.GetPlayer();
                    
                    if (!owningPlayer.IsAISimPlayer)
                    {
                        Entity<Sim> commanderEntity = owningPlayer.CommanderEntity;
                        TransactionOperator transactionOperator =
                            entity.ChangeSet.EntityManager.TransactionManager.GetTransactionOperator(commanderEntity);

                        // Unsubscribing happens before the units are updated, so no broadcast
                        // handlers of this processor fire during the refresh.
                        mEventBroadcaster.UnsubscribeAll(this);
                        foreach (Entity<Sim> commanderDependant in commanderEntity.GetComponent<CommanderComponent>().Units)
                        {
                            this.UpdatePopulation(commanderDependant,
                                commanderDependant.GetComponent<PopulationComponent>(), transactionOperator);
                        }
                    }
                    
                    break;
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
			
            mEventBroadcaster = SimGame.SimContext.Manager.GlobalEventBroadcaster;
            mPopulationInventoryAttributes = service.PopulationInventoryAttributes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            if (service == null)
            {
                return;
            }
			
            mEventBroadcaster = null;
        }

        #endregion
    }
}
