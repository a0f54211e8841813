using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    public sealed partial class TechTreeProcessor
    {
        partial void SubscribeProductionLocks()
        {
            mEventBroadcaster.Subscribe<ModifyTechEvent<Sim>>(ModifyTechEventHandler);
            mEventBroadcaster.Subscribe<EntityAddToProductionQueueEvent>(EntityAddToProductionQueueEventHandler);
            mEventBroadcaster.Subscribe<EntityProducedEvent>(EntityProducedEventHandler);
            mEventBroadcaster.Subscribe<ProductionStartedEvent<Sim>>(ProductionStartedEventHandler);
            mEventBroadcaster.Subscribe<ProductionCancelledEvent<Sim>>(ProductionCancelledEventHandler);
        }

        partial void UnsubscribeProductionLocks()
        {
            mEventBroadcaster.Unsubscribe<ModifyTechEvent<Sim>>(ModifyTechEventHandler);
            mEventBroadcaster.Unsubscribe<EntityAddToProductionQueueEvent>(EntityAddToProductionQueueEventHandler);
            mEventBroadcaster.Unsubscribe<EntityProducedEvent>(EntityProducedEventHandler);
            mEventBroadcaster.Unsubscribe<ProductionStartedEvent<Sim>>(ProductionStartedEventHandler);
            mEventBroadcaster.Unsubscribe<ProductionCancelledEvent<Sim>>(ProductionCancelledEventHandler);
        }

        private void ModifyTechEventHandler(ModifyTechEvent<Sim> ev)
        {
            if (ev.TargetEntity.IsNull)
            {
                return;
            }

            TechProduction[] productionInfo = ev.EntityProxy.gameEntity.EntityData.productionInfo;

            if (productionInfo.Length != 0)
            {
                for (int i = 0; i < productionInfo.Length; i++)
                {
                    CSVEntity csvEntity = CSVDatabase.Instance.FindRow<CSVEntity>(productionInfo[i].itemToProduceUID, false);

                    for (int j = 0; j < csvEntity.takeSkillIds.Count; j++)
                    {
                        // Each produced item's skills are unlocked and then activated, in that
                        // order.
                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.takeSkillIds[j]),
                            ModificationOperation.UnlockTech);

                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.takeSkillIds[j]),
                            ModificationOperation.Activate);
                    }

                    for (int k = 0; k < csvEntity.startWithSkillIds.Count; k++)
                    {
                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.startWithSkillIds[k]),
                            ModificationOperation.UnlockTech);

                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.startWithSkillIds[k]),
                            ModificationOperation.Activate);
                    }

                    if (csvEntity.invulnerableSet)
                    {
                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.invulnerableSetId),
                            ModificationOperation.UnlockTech);

                        ModifyTech(ev.TargetEntity,
                            AbilityFactory.CreateAttributes(csvEntity.invulnerableSetId),
                            ModificationOperation.Activate);
                    }
                }
            }

            for (int i = 0; i < ev.EntityProxy.gameEntity.EntityData.alteredSkillIDs.Length; i++)
            {
                CSVAbility currentAbilityUpgrade = SimtechDB.GetCurrentAbilityUpgrade(ev.EntityProxy.gameEntity.EntityData.alteredSkillIDs[i]);

                if (currentAbilityUpgrade == null)
                {
                    continue;
                }

                AbilityAttributes attributes = AbilityFactory.CreateAttributes(currentAbilityUpgrade);
                ModifyTech(ev.TargetEntity, attributes, ModificationOperation.UnlockTech);
                ModifyTech(ev.TargetEntity, attributes, ModificationOperation.Activate);
            }

            if (ev.EntityProxy.gameEntity.collection != null &&
                ev.EntityProxy.gameEntity.collection.collectionData.isInternal)
            {
                AbilityAttributes undeletableAttributes = AbilityFactory.CreateAttributes(GlobalConsts.Py3Abilities.kUndeletable);

                ModifyTech(ev.TargetEntity, undeletableAttributes, ModificationOperation.UnlockTech);
                ModifyTech(ev.TargetEntity, undeletableAttributes, ModificationOperation.Activate);
            }
        }

        private void GetTechTreeOwnerEntityAndComponent(Entity<Sim> producer,
            Entity<Sim> commander,
            bool useCommanderTechTree,
            out Entity<Sim> entity,
            out TechTreeComponent<Sim> techTreeComponent)
        {
            // The commander is used when asked for and present, or whenever there is no producer,
            // even if the commander is null too.
            if ((useCommanderTechTree && commander.IsNotNull) || producer.IsNull)
            {
                entity = commander;
                techTreeComponent = commander.GetOrAdd<TechTreeComponent<Sim>>();
            }
            else
            {
                entity = producer;
                techTreeComponent = producer.GetOrAdd<TechTreeComponent<Sim>>();
            }
        }

        private void EntityAddToProductionQueueEventHandler(EntityAddToProductionQueueEvent ev)
        {
            Entity<Sim> entity;

            // The commander is preferred as the tech owner, then the producer; with neither the
            // event is ignored.
            if (ev.Commander.IsNotNull)
            {
                entity = ev.Commander;
            }
            else
            {
                entity = ev.Producer;
            }

            if (entity.IsNull)
            {
                return;
            }

            TechAttributes techAttributes = AbilityFactory.CreateAttributes(GlobalConsts.Py3Abilities.kProductionLock);

            if (ev.TargetDescription.EntityData.uid == GlobalConsts.GoldErgoneUID)
            {
                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(entity,
                    ev.Producer,
                    techAttributes,
                    ModificationOperation.UnlockTechDependencies));
            }

            Entity<Sim> producerOwner = Entity<Sim>.Null;
            Entity<Sim> commanderOwner = Entity<Sim>.Null;

            TechTreeComponent<Sim> techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity);

            // The producer owner is only set when producer and commander are the same entity, and
            // stays null otherwise.
            if (ev.Producer == ev.Commander)
            {
                GetTechTreeOwnerEntityAndComponent(ev.Producer, ev.Commander, false, out producerOwner, out techTreeComponent);
            }

            if (ev.Producer.IsNotNull)
            {
                GetTechTreeOwnerEntityAndComponent(ev.Producer, ev.Commander, true, out commanderOwner, out _);
            }

            int newQuantity = 1;
            Property quantityProperty = new Property("newQuantity", newQuantity);

            techAttributes.RefreshLockout(true);

            TechProduction techProduction = new TechProduction(ev.ItemProductionUID)
            {
                isFake = false,
                isPrimary = techTreeComponent != null &&
                            (techTreeComponent.TechStateToTechDictionary[TechState.Available].Count != 0 ||
                             techTreeComponent.TechStateToTechDictionary[TechState.Locked].Count != 0)
            };

            if (techProduction.isPrimary)
            {
                techProduction.SetLockout(techAttributes.TechLockout);
                techAttributes.EnableLockout = !ev.UpdateFromQueue;
                quantityProperty = techProduction.TrySetTechProductionQuantity(quantityProperty);
            }

            // When the producer owner differs from the owner entity, the event goes to the
            // producer owner, which may be null.
            if (producerOwner != entity)
            {
                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(producerOwner, techProduction, techAttributes, ModificationOperation.UnlockTechDependencies));
            }
            else
            {
                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(entity, ev.Producer, techProduction, techAttributes, ModificationOperation.UnlockTechDependencies));
            }

            if (commanderOwner != producerOwner && commanderOwner != entity)
            {
                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(commanderOwner, ev.Producer, techProduction, techAttributes, ModificationOperation.UnlockTechDependencies));
            }

            if (techProduction.isPrimary)
            {
                techProduction.SetLockout(techAttributes.TechLockout);

                EntityProxy<Sim, SimCreationPayload> entityProxy = ev.Producer;

                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(
                    entity,
                    entityProxy,
                    entityProxy.gameEntity.ProductionComponent.productionQueue.producingProductions[ev.ItemProductionUID].productionProxies[0],
                    techAttributes,
                    ModificationOperation.Activate));

                if (entity != commanderOwner)
                {
                    mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(
                        commanderOwner,
                        entityProxy,
                        entityProxy.gameEntity.ProductionComponent.productionQueue.producingProductions[ev.ItemProductionUID].productionProxies[0],
                        techAttributes,
                        ModificationOperation.Activate));
                }

                IKVContainer kvContainer = techProduction.GetIKVContainer();

                mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(entity, kvContainer, true));

                if (entity != commanderOwner)
                {
                    mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(commanderOwner, kvContainer, true));
                }

                // Lockout is switched off after the primary broadcasts so the facet events below
                // are sent without it.
                techAttributes.EnableLockout = false;
            }

            EntityProxy<Sim, SimCreationPayload>[] requiredFacets = ev.EntityProxy.gameEntity.RequiredFacets;

            if (!ev.UpdateFromQueue)
            {
                for (int i = 0; i < requiredFacets.Length; i++)
                {
                    mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(entity,
                        ev.Producer,
                        requiredFacets[i],
                        techAttributes,
                        ModificationOperation.UnlockTechDependencies));
                }

                // Lockout comes back on only when the request did not come from the queue.
                techAttributes.EnableLockout = true;
            }

            if (ev.CommanderHotkeyed || !techProduction.isPrimary)
            {
                techAttributes.AddModifier(ModificationOperation.UnlockTech);
            }

            for (int i = 0; i < requiredFacets.Length; i++)
            {
                techAttributes.AddModifier(ModificationOperation.UnlockTech);

                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(entity, requiredFacets[i], techProduction, techAttributes, ModificationOperation.UnlockTech));

                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(entity, requiredFacets[i], requiredFacets[i], techAttributes, ModificationOperation.Activate));
            }

            if (ev.CommanderHotkeyed)
            {
                techAttributes.EnableLockout = false;
            }

            if (!techProduction.isPrimary)
            {
                return;
            }

            if (techAttributes.EnableLockout)
            {
                // Throws when no available tech matches the production UID.
                techAttributes.TechLockoutLifespan = techTreeComponent.TechStateToTechDictionary[TechState.Available].Find(x => x.TECHUID == ev.ItemProductionUID).TechLockoutLifespan;
            }

            EntityProxy<Sim, SimCreationPayload> technologiesForEntity = ev.EntityProxy.GetTechnologiesForEntity(ev.ItemProductionUID);
            bool outputt = false;

            for (int i = 0; i < technologiesForEntity.gameEntity.OutputtProxies.Length; i++)
            {
                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(
                    entity,
                    ev.Producer,
                    technologiesForEntity.gameEntity.OutputtProxies[i].EntityProxy,
                    techAttributes,
                    ModificationOperation.UnlockTechDependencies));

                for (int j = 0; j < technologiesForEntity.gameEntity.OutputtProxies[i].EntityProxy.gameEntity.OutputtProxies.Length; j++)
                {
                    mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(
                        entity,
                        ev.Producer,
                        technologiesForEntity.gameEntity.OutputtProxies[i].EntityProxy.gameEntity.OutputtProxies[j].EntityProxy,
                        techAttributes,
                        ModificationOperation.UnlockTechDependencies));
                }

                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(
                    entity,
                    ev.Producer,
                    technologiesForEntity.gameEntity.OutputtProxies[i].EntityProxy,
                    technologiesForEntity.gameEntity.OutputtProxies[i].EntityProxy,
                    techAttributes,
                    ModificationOperation.Activate));

                // Outputts count only when the producer makes exactly this one item and outputts
                // were asked for.
                if (ev.Producer.gameEntity.EntityData.productionInfo.Length == 1 &&
                    ev.Producer.gameEntity.EntityData.productionInfo[0].itemToProduceUID == ev.ItemProductionUID &&
                    ev.UseOutputts)
                {
                    outputt = true;
                }
            }

            if (entity != producerOwner)
            {
                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(producerOwner, ev.Producer, techProduction, techAttributes, ModificationOperation.UnlockTech));
            }
            else
            {
                mEventBroadcaster.Broadcast(ModifyTechLockoutEvent<Sim>.GetEvent(entity, ev.Producer, techAttributes, ModificationOperation.UnlockTech));
            }

            IKVContainer kvProduction = techProduction.GetIKVContainer();

            // CreatingOutputts is written only when a lockout event has already occurred.
            if (ModifyTechLockoutEvent<Sim>.Occurred)
            {
                if (outputt)
                {
                    kvProduction["CreatingOutputts"] = true;
                    techAttributes.AddModifier(ModificationOperation.UnlockTech);
                }
                else
                {
                    kvProduction["CreatingOutputts"] = false;
                }
            }

            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(ev.EntityProxy, kvProduction, false));
            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(entity, kvProduction, false));

            if (entity != commanderOwner && commanderOwner.IsNotNull)
            {
                mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(commanderOwner, kvProduction, false));
            }

            // Only productions that are not available mark the request as locked out.
            if (techProduction.Lockout == StateLockout.Available)
            {
                return;
            }

            ev.IsLockedOut.Value = true;
        }

        private void EntityProducedEventHandler(EntityProducedEvent ev)
        {
            // Modifiers are written again only when a lockout was recorded while queueing.
            if (!ev.IsLockedOut.WasWritten)
            {
                return;
            }

            ev.TargetEntity.BuffComponent.Modifiers.Write();
        }

        private void ProductionStartedEventHandler(ProductionStartedEvent<Sim> ev)
        {
            // The guard reads Production, but the owner values below are taken from
            // LocalProduction.
            if (ev.Production.ProducerProxy.IsNull &&
                ev.Production.Commander.IsNull)
            {
                return;
            }

            Entity<Sim> producer = ev.LocalProduction.ProducerProxy.IsNotNull ? 
                                   ev.LocalProduction.ProducerProxy.gameEntity.Entity : 
                                   Entity<Sim>.Null;
            Entity<Sim> commander;
            
            if (ev.LocalProduction.Commander.IsNotNull)
            {
                commander = ev.LocalProduction.Commander.gameEntity.Entity;
            }
            else
            {
                commander = Entity<Sim>.Null;
            }
                
            Entity<Sim> techOwner = commander;
            Entity<Sim> producerOwner = Entity<Sim>.Null;

            TechTreeComponent<Sim> techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(commander);

            if (producer == commander)
            {
                GetTechTreeOwnerEntityAndComponent(producer, commander, false, out producerOwner, out techTreeComponent);
            }

            IKVContainer kvContainer = ev.LocalProduction.GetIKVContainer();

            TechAttributes techAttributes = AbilityFactory.CreateAttributes(GlobalConsts.Py3Abilities.kProductionLock);
            techAttributes.RefreshLockout(true);

            if (ev.LocalProduction.isPrimary)
            {
                techAttributes.SetLockout(ev.LocalProduction.Lockout, false);
                techAttributes.AddModifier(ModificationOperation.Activate);
            }
            else
            {
                techAttributes.EnableLockout = false;
                techAttributes.AddModifier(ModificationOperation.UnlockTech);
            }

            mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(techOwner, ev.Production, techAttributes, ModificationOperation.Activate));

            if (producerOwner != techOwner)
            {
                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(producerOwner, ev.Production, techAttributes, ModificationOperation.Activate));
            }

            techAttributes.RefreshLockout(true);

            if (producer != commander)
            {
                mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(commander, producer, ev.LocalProduction, techAttributes, ModificationOperation.UnlockTechDependencies));
            }

            // The change events are sent only when this production is still among the tree's
            // available techs.
            if (!techTreeComponent.TechStateToTechDictionary[TechState.Available].Exists(x => x is TechProduction production && production == ev.LocalProduction))
            {
                return;
            }

            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(commander, kvContainer, true));

            if (commander != producerOwner)
            {
                mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(producerOwner, kvContainer, true));
            }
        }

        private void ProductionCancelledEventHandler(ProductionCancelledEvent<Sim> ev)
        {
            Entity<Sim> primaryOwner;
            Entity<Sim> producerOwner;

            // When the producer is the commander it is the only owner; otherwise the commander is
            // primary and the producer is second.
            if (ev.ProducerEntity.IsNotNull)
            {
                if (ev.ProducerEntity == ev.Commander)
                {
                    primaryOwner = ev.ProducerEntity;
                    producerOwner = Entity<Sim>.Null;
                }
                else
                {
                    primaryOwner = ev.Commander;
                    producerOwner = ev.ProducerEntity;
                }
            }
            else if (ev.Commander.IsNotNull)
            {
                primaryOwner = ev.Commander;
                producerOwner = Entity<Sim>.Null;
            }
            else
            {
                return;
            }

            TechTreeComponent<Sim> techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(primaryOwner);

            // Only the first matching active production is released in each tree.
            for (int i = 0; i < techTreeComponent.TechStateToTechDictionary[TechState.Active].Count; i++)
            {
                if (techTreeComponent.TechStateToTechDictionary[TechState.Active][i] is TechProduction tp &&
                    tp == ev.Production)
                {
                    tp.Release();
                    break;
                }
            }

            if (producerOwner.IsNotNull)
            {
                techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(producerOwner);

                for (int i = 0; techTreeComponent.TechStateToTechDictionary[TechState.Active].Count != i; i++)
                {
                    if (techTreeComponent.TechStateToTechDictionary[TechState.Active][i] is TechProduction tp &&
                        tp == ev.Production)
                    {
                        tp.Release();
                        break;
                    }
                }
            }

            IKVContainer kvContainer = ev.Production.GetIKVContainer();

            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(producerOwner, kvContainer, false));

            TechAttributes techAttributes = AbilityFactory.CreateAttributes(GlobalConsts.Py3Abilities.kProductionLock);
            techAttributes.RefreshLockout(true);

            mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(primaryOwner, ev.Production, techAttributes, ModificationOperation.Deactivate));

            if (producerOwner.IsNull)
            {
                return;
            }

            mEventBroadcaster.Broadcast(new ModifyTechLockoutEvent<Sim>(producerOwner, ev.Production, techAttributes, ModificationOperation.Deactivate));
        }
    }
}
