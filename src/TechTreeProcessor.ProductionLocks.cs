/*
 * Locks a produced tech on tech trees for the life of a queued production, and unlocks the skills
 * of items an owner can produce. SubscribeProductionLocks hooks up three handlers, and
 * UnsubscribeProductionLocks removes them. They follow a production from queueing to its start or
 * cancel. The queue handler creates a TechProduction and keeps it on the producer's queued item.
 * The start and cancel handlers read a TechProduction from their events. Each handler picks the
 * owners whose trees it touches (the commander, the producer or both) and broadcasts lockout
 * ModifyTechEvents and TechProductionChangedEvents for them. ModifyProductionLock turns one
 * operation into a tech state on one owner's tree: InQueue, InProduction or unregistered.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed partial class TechTreeProcessor
    {
        /// <summary>
        /// Subscribe and Unsubscribe name the same three handlers. A handler added to one list must
        /// be added to the other, or subscription and removal no longer match.
        /// </summary>
        partial void SubscribeProductionLocks()
        {
            mEventBroadcaster.Subscribe<EntityAddToProductionQueueEvent>(EntityAddToProductionQueueEventHandler);
            mEventBroadcaster.Subscribe<ProductionStartedEvent<Sim>>(ProductionStartedEventHandler);
            mEventBroadcaster.Subscribe<ProductionCancelledEvent<Sim>>(ProductionCancelledEventHandler);
        }

        partial void UnsubscribeProductionLocks()
        {
            mEventBroadcaster.Unsubscribe<EntityAddToProductionQueueEvent>(EntityAddToProductionQueueEventHandler);
            mEventBroadcaster.Unsubscribe<ProductionStartedEvent<Sim>>(ProductionStartedEventHandler);
            mEventBroadcaster.Unsubscribe<ProductionCancelledEvent<Sim>>(ProductionCancelledEventHandler);
        }

        /// <summary>
        /// What the tech event handler does for a tech owner that produces items: the abilities
        /// each item it produces takes and starts with are unlocked and activated on its tree.
        /// </summary>
        private void UnlockTechForProducedItems(ModifyTechEvent<Sim> ev)
        {
            // A null owner has no abilities to read, so nothing is modified.
            if (ev.TechOwner.IsNull())
            {
                return;
            }

            // There is one entry per ability whose cast produces an entity. An owner without an
            // ability collection gets an empty array, and the loops below do nothing.
            TechProduction[] productionInfo = TechProduction.ProductionInfoOf(ev.TechOwner);

            if (productionInfo.Length != 0)
            {
                for (int i = 0; i < productionInfo.Length; i++)
                {
                    // If two abilities produce the same blueprint, there are two entries, so that
                    // blueprint's skill IDs are unlocked and activated twice.
                    BlueprintAbilities csvEntity = new BlueprintAbilities(productionInfo[i].Blueprint);

                    for (int j = 0; j < csvEntity.takeSkillIds.Count; j++)
                    {
                        ModifyTech(ev.TechOwner,
                            csvEntity.takeSkillIds[j],
                            ModificationOperation.UnlockTech);

                        ModifyTech(ev.TechOwner,
                            csvEntity.takeSkillIds[j],
                            ModificationOperation.Activate);
                    }

                    for (int k = 0; k < csvEntity.startWithSkillIds.Count; k++)
                    {
                        ModifyTech(ev.TechOwner,
                            csvEntity.startWithSkillIds[k],
                            ModificationOperation.UnlockTech);

                        ModifyTech(ev.TechOwner,
                            csvEntity.startWithSkillIds[k],
                            ModificationOperation.Activate);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the commander when its tree is asked for and it exists, or whenever the producer
        /// is null; otherwise it picks the producer. With useCommanderTechTree true and a null
        /// commander, the producer is still chosen. The chosen entity gets a tech tree component if
        /// it has none.
        /// </summary>
        private void GetTechTreeOwnerEntityAndComponent(Entity<Sim> producer,
            Entity<Sim> commander,
            bool useCommanderTechTree,
            out Entity<Sim> entity,
            out TechTreeComponent<Sim> techTreeComponent)
        {
            if ((useCommanderTechTree && commander.IsNotNull) || producer.IsNull())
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

            // The commander is the main owner when there is one; a producer with no commander owns
            // the lock itself.
            if (ev.Commander.IsNotNull)
            {
                entity = ev.Commander;
            }
            else
            {
                entity = ev.Producer;
            }

            if (entity.IsNull())
            {
                return;
            }

            // The production's lock is the tech its blueprint produces: a production that produces
            // no tech locks nothing.
            TechAttributes techAttributes = ev.Blueprint?.GetElement<ProduceTechAttributes>()?.TechToProduce;

            if (techAttributes == null)
            {
                return;
            }

            // Both start as Null and are filled only in the cases below, so later comparisons can
            // be against Null.
            Entity<Sim> producerOwner = Entity<Sim>.Null;
            Entity<Sim> commanderOwner = Entity<Sim>.Null;

            // isPrimary below is judged on this tree, unless the next step replaces it with the
            // producer's tree.
            TechTreeComponent<Sim> techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity);

            // producerOwner is set only when producer and commander are the same entity. It is
            // then that entity, and its own tree is read. Otherwise producerOwner stays Null.
            if (ev.Producer == ev.Commander)
            {
                GetTechTreeOwnerEntityAndComponent(ev.Producer, ev.Commander, false, out producerOwner, out techTreeComponent);
            }

            if (ev.Producer.IsNotNull)
            {
                // commanderOwner becomes the commander, or the producer when there is no
                // commander. With a null producer it stays Null. The tree output is discarded.
                GetTechTreeOwnerEntityAndComponent(ev.Producer, ev.Commander, true, out commanderOwner, out _);
            }

            // isPrimary holds when the chosen tree lists any Available or Locked tech. A tree with
            // neither gives a non-primary production, which gets only the dependency locks below.
            TechProduction techProduction = new TechProduction(ev.ItemID, ev.Blueprint, techAttributes, ev.Producer, ev.Commander)
            {
                isFake = false,
                isPrimary = techTreeComponent != null &&
                            (techTreeComponent.TechStateToTechDictionary[TechState.Available].Count != 0 ||
                             techTreeComponent.TechStateToTechDictionary[TechState.Locked].Count != 0)
            };

            // The production keeps its tech production on its item, where its start and its
            // cancel find it.
            TechProduction.Keep(ev.Producer, ev.QueueTag, techProduction);

            // For example, if producer and commander are one entity E, then entity, producerOwner
            // and commanderOwner are all E. This sends one UnlockTechDependencies event to E, and
            // the next check sends none.
            if (producerOwner != entity)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(producerOwner, techProduction.Tech, ModificationOperation.UnlockTechDependencies));
            }
            else
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(entity, techProduction.Tech, ModificationOperation.UnlockTechDependencies));
            }

            // commanderOwner gets its own dependency lock only when it differs from both the main
            // owner and producerOwner.
            if (commanderOwner != producerOwner && commanderOwner != entity)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(commanderOwner, techProduction.Tech, ModificationOperation.UnlockTechDependencies));
            }

            // Only a primary production takes the Activate lock and announces itself as locked.
            // commanderOwner is told separately only when it is not the main owner.
            if (techProduction.isPrimary)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(
                    entity,
                    techAttributes,
                    ModificationOperation.Activate));

                if (entity != commanderOwner)
                {
                    mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(
                        commanderOwner,
                        techAttributes,
                        ModificationOperation.Activate));
                }

                IKVContainer kvContainer = techProduction.GetIKVContainer();

                mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(entity, kvContainer, true));

                if (entity != commanderOwner)
                {
                    mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(commanderOwner, kvContainer, true));
                }
            }

            // Everything after this point also runs only for primary productions.
            if (!techProduction.isPrimary)
            {
                return;
            }

            // This is read from the producer rather than the main owner, so it lists the
            // blueprints the producer itself can make.
            TechProduction[] productionInfo = TechProduction.ProductionInfoOf(ev.Producer);
            bool outputt = false;

            // Outputts count only when the producer makes exactly this one item.
            if (productionInfo.Length == 1 && productionInfo[0].Blueprint == ev.Blueprint)
            {
                // A producer with two producing abilities gives false here, even if both make this
                // blueprint.
                outputt = true;
            }

            // UnlockTech follows the Activate lock sent above, to producerOwner when it differs
            // from the main owner, and otherwise to the main owner.
            if (entity != producerOwner)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(producerOwner, techProduction.Tech, ModificationOperation.UnlockTech));
            }
            else
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(entity, techAttributes, ModificationOperation.UnlockTech));
            }

            // GetIKVContainer refills and returns the production's single container. kvProduction
            // is therefore the same object already sent with the locked notices above, and
            // CreatingOutputts written next appears on it too.
            IKVContainer kvProduction = techProduction.GetIKVContainer();

            if (outputt)
            {
                kvProduction["CreatingOutputts"] = true;
            }
            else
            {
                kvProduction["CreatingOutputts"] = false;
            }

            // These unlocked notices go to the producer and the main owner even when they are the
            // same entity. commanderOwner gets a third notice only when it is distinct and
            // non-null.
            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(ev.Producer, kvProduction, false));
            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(entity, kvProduction, false));

            if (entity != commanderOwner && commanderOwner.IsNotNull)
            {
                mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(commanderOwner, kvProduction, false));
            }
        }

        private void ProductionStartedEventHandler(ProductionStartedEvent<Sim> ev)
        {
            // Only a production that produces a tech has a tech production to lock.
            if (ev.Production == null)
            {
                return;
            }

            // A production with neither a producer nor a commander has no tree to lock.
            if (ev.Production.ProducerProxy.IsNull() &&
                ev.Production.Commander.IsNull())
            {
                return;
            }

            // The owners come from LocalProduction, while the tech of the Activate lock comes from
            // Production.
            Entity<Sim> producer = ev.LocalProduction.ProducerProxy.IsNotNull ? 
                                   ev.LocalProduction.ProducerProxy : 
                                   Entity<Sim>.Null;
            Entity<Sim> commander;
            
            if (ev.LocalProduction.Commander.IsNotNull)
            {
                commander = ev.LocalProduction.Commander;
            }
            else
            {
                commander = Entity<Sim>.Null;
            }
                
            // Here the commander is the owner that gets the Activate lock, with no fallback to the
            // producer.
            Entity<Sim> techOwner = commander;
            Entity<Sim> producerOwner = Entity<Sim>.Null;

            TechTreeComponent<Sim> techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(commander);

            // As in the queue handler, producerOwner is set only when producer and commander are
            // one entity. In that case, the tree checked below is that entity's.
            if (producer == commander)
            {
                GetTechTreeOwnerEntityAndComponent(producer, commander, false, out producerOwner, out techTreeComponent);
            }

            IKVContainer kvContainer = ev.LocalProduction.GetIKVContainer();

            mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(techOwner, ev.Production.Tech, ModificationOperation.Activate));

            if (producerOwner != techOwner)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(producerOwner, ev.Production.Tech, ModificationOperation.Activate));
            }

            // When producer and commander differ, the commander also gets an
            // UnlockTechDependencies lock for the local production's tech.
            if (producer != commander)
            {
                mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(commander, ev.LocalProduction.Tech, ModificationOperation.UnlockTechDependencies));
            }

            // The locked notices go out only if the tree lists the tech as Available. Otherwise
            // the handler stops after the lock events.
            if (!techTreeComponent.TechStateToTechDictionary[TechState.Available].ContainsKey(ev.LocalProduction.Tech))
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
            // Only a cancelled production that produces a tech has a lock to release.
            if (ev.Production == null)
            {
                return;
            }

            // For example, producer P with a different commander C gives primaryOwner C and
            // producerOwner P. P acting as its own commander gives primaryOwner P and a Null
            // producerOwner. A lone commander C gives primaryOwner C.
            Entity<Sim> primaryOwner;
            Entity<Sim> producerOwner;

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

            // If the primary owner's tree holds the tech InProduction, the production lets go of
            // its item. The loop stops at the first match.
            for (int i = 0; i < techTreeComponent.TechStateToTechDictionary[TechState.InProduction].Count; i++)
            {
                if (techTreeComponent.TechStateToTechDictionary[TechState.InProduction].GetKeyAtIndex(i) == ev.Production.Tech)
                {
                    ev.Production.Release();
                    break;
                }
            }

            if (producerOwner.IsNotNull)
            {
                // Release clears mItem, so a second call from this loop changes nothing; the item
                // is released at most once.
                techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(producerOwner);

                for (int i = 0; techTreeComponent.TechStateToTechDictionary[TechState.InProduction].Count != i; i++)
                {
                    if (techTreeComponent.TechStateToTechDictionary[TechState.InProduction].GetKeyAtIndex(i) == ev.Production.Tech)
                    {
                        ev.Production.Release();
                        break;
                    }
                }
            }

            IKVContainer kvContainer = ev.Production.GetIKVContainer();

            // This unlocked notice goes to producerOwner, which is Null unless there is a separate
            // producer.
            mEventBroadcaster.Broadcast(new TechProductionChangedEvent<Sim>(producerOwner, kvContainer, false));

            TechAttributes techAttributes = ev.Production.Tech;

            // Deactivate reaches the primary owner in every case that gets this far, and reaches
            // the producer's tree only when it is a separate owner.
            mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(primaryOwner, techAttributes, ModificationOperation.Deactivate));

            if (producerOwner.IsNull())
            {
                return;
            }

            mEventBroadcaster.Broadcast(ModifyTechEvent<Sim>.GetLockoutEvent(producerOwner, techAttributes, ModificationOperation.Deactivate));
        }

        /// <summary>
        /// A production lock (a fake tech event): the tech its production makes is held on the
        /// owner's tree while it is queued (UnlockTech, UnlockTechDependencies: InQueue) and while
        /// it is produced (Activate: InProduction), so it is not researched twice at once; a
        /// cancel (Deactivate) takes it off the tree again. A tech the tree holds completed or
        /// already further along stays as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ModifyProductionLock(Entity<Sim> techOwner, TechAttributes techAttributes, ModificationOperation techModification)
        {
            // An owner without a tree gets one here, so the state lookup always has a tree to
            // read.
            TechTreeComponent<Sim> techTree = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(techOwner);
            TechState? previous = techTree.GetTechState(techAttributes);

            // Deactivate is checked first and always returns, so any other bits combined with it
            // are ignored. It clears the tech only from InQueue or InProduction and leaves other
            // states as they are.
            if ((techModification & ModificationOperation.Deactivate) != 0)
            {
                if (previous == TechState.InQueue || previous == TechState.InProduction)
                {
                    techTree.UnregisterTech(techAttributes);
                }
                return;
            }

            // Past this point, neither Activate nor an unlock changes a Completed or InProduction
            // tech.
            if (previous == TechState.Completed || previous == TechState.InProduction)
            {
                return;
            }

            // For example, an Available tech goes to InQueue on UnlockTech and then to
            // InProduction on Activate, and a later Deactivate unregisters it. A tech with no
            // state goes straight to InProduction on Activate.
            if ((techModification & ModificationOperation.Activate) != 0)
            {
                techTree.RegisterTech(techAttributes, TechState.InProduction);
            }
            else if (previous != TechState.InQueue && (techModification & (ModificationOperation.UnlockTech | ModificationOperation.UnlockTechDependencies)) != 0)
            {
                techTree.RegisterTech(techAttributes, TechState.InQueue);
            }
        }
    }
}
