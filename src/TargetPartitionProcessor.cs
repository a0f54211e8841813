/*
 * Keeps a TargetEntityCollection for every commander, plus one on an extra holder entity that
 * takes targets without a valid commander, so target searches can look per owner and per attack
 * priority. Event handlers add targetable entities to, or remove them from, the right holder's
 * per-priority list. When asked to update partitions, they also queue the entity in the matching
 * partition's add or remove set. Each tick, DoProcess first moves the entities that the previous
 * ApplyPartitionSets pass listed for another commander. Then, for every holder, it applies the
 * queued sets, re-places moving or unplaced entities, lists those now owned elsewhere, and records
 * the collection's checksum. All collections share one priority set built at initialization.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TargetPartitionProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<Core.Map.RTSGameMap>, IUse<IAttributeDatabase>
    {
        private static readonly Name sTargetEntityCollectionLabel = nameof(sTargetEntityCollectionLabel);

        /// <summary>
        /// Tells static entities from mobile ones; mobile entities are re-placed every tick in
        /// ApplyPartitionSets.
        /// </summary>
        private readonly EntityProximityService mEntityProximityService;
        /// <summary>
        /// Consulted on lifetime changes so that entities blocked by a missing dependency are not
        /// added.
        /// </summary>
        private readonly SimRequirementValidator mRequirementValidator;

        /// <summary>
        /// Holder for targets whose commander is missing or invalid. It is made at initialization
        /// and despawned at shutdown.
        /// </summary>
        private Entity<Sim> mCommanderlessTargets;
        /// <summary>
        /// Holds every priority any blueprint gives, plus the default. Each collection gets one
        /// partition and one list per member, so a target's priority must be in this set for it to
        /// have a list to join.
        /// </summary>
        private BBIHashSet<byte> mTargetPriorities;

        /// <summary>
        /// Built once from ApplyPartitionSets so that each tick's query reuses the same delegate.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mPartitionAction;

        private GameAttributes mGameAttributes;
        private Core.Map.RTSGameMap mRTSGameMap;
        /// <summary>
        /// The game data, whose blueprints give the attack target priorities.
        /// </summary>
        private IAttributeDatabase mAttributeDatabase;
        private EntitySystem<Sim> mEntitySystem;
        private IEventBroadcaster mEventBroadcaster;

        /// <summary>
        /// Takes the simulation's requirement validator and its proximity service, whose searches
        /// go over the collections kept here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetPartitionProcessor(SimRequirementValidator requirementValidator, EntityProximityService entityProximityService)
            : base(SimProfilerCategory.TargetPartitionProcess, "Target Partition Processor")
        {
            mRequirementValidator = requirementValidator;
            mEntityProximityService = entityProximityService;
            mPartitionAction = ApplyPartitionSets;
        }

        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;

        void IUse<Core.Map.RTSGameMap>.Bind(Core.Map.RTSGameMap service) => mRTSGameMap = service;
        void IUse<Core.Map.RTSGameMap>.Unbind(Core.Map.RTSGameMap service) => mRTSGameMap = null;

        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service) => mAttributeDatabase = service;
        void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service) => mAttributeDatabase = null;

        /// <summary>
        /// The map and the attribute database must be bound before this runs, since both are read
        /// here.
        /// </summary>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            TargetEntityCollection.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            mEntitySystem = entityProcess.EntitySystem;

            // The priorities the game's blueprints give, and the default one of those that give
            // none.
            mTargetPriorities = new BBIHashSet<byte>();
            mTargetPriorities.Add(TargetPriorityHelper.GetDefaultAttackTargetPriority);
            foreach (TargetPriorityAttributes data in mAttributeDatabase.GetAll<TargetPriorityAttributes>())
            {
                mTargetPriorities.Add(data.AttackTargetPriority);
            }

            Core.Grid.GridRect mapBounds = mRTSGameMap.GridRect;

            mCommanderlessTargets = entityProcess.MakeEntity(nameof(mCommanderlessTargets));
            // The commanderless collection spans the whole map in world units, as commander
            // collections do.
            TargetEntityCollection collection = TargetEntityCollection.Reserve(mapBounds.ToWorldRect(), mTargetPriorities);
            mCommanderlessTargets.Set(collection);

            // Handlers stay subscribed until OnShutdown unsubscribes the same methods.
            IEventBroadcaster broadcaster = mEventBroadcaster = entityProcess;
            broadcaster.Subscribe<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            broadcaster.Subscribe<TargetableCreatedEvent>(OnTargetableCreated);
            broadcaster.Subscribe<EntitySuspensionStateChangedEvent<Sim>>(OnEntitySuspensionStateChanged);
            broadcaster.Subscribe<EntitiesKilledEvent>(OnEntitiesAboutToDieEvent);
            broadcaster.Subscribe<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            broadcaster.Subscribe<CommanderOwnershipChangedEvent<Sim>>(OnCommanderOwnershipChanged);
            // Each commander keeps its own target entity collection.
            broadcaster.Subscribe<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.Unsubscribe<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            mEventBroadcaster.Unsubscribe<TargetableCreatedEvent>(OnTargetableCreated);
            mEventBroadcaster.Unsubscribe<EntitySuspensionStateChangedEvent<Sim>>(OnEntitySuspensionStateChanged);
            mEventBroadcaster.Unsubscribe<EntitiesKilledEvent>(OnEntitiesAboutToDieEvent);
            mEventBroadcaster.Unsubscribe<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            mEventBroadcaster.Unsubscribe<CommanderOwnershipChangedEvent<Sim>>(OnCommanderOwnershipChanged);
            mEventBroadcaster.Unsubscribe<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
            mEventBroadcaster = null;

            // The holder is despawned before the priority set it was built from is released.
            entityProcess.DespawnEntity(mCommanderlessTargets);
            mTargetPriorities.Release();
            mEntitySystem = null;
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Every holder's pending moves run before any holder applies its sets, so a moved
            // entity is already in its new collection when that collection is scanned.
            Entity<Sim>[] commanderEntities = entityProcess.EntitySystem.Query().HasAll<TargetEntityCollection>().ToArray();
            for (int i = 0, iMax = commanderEntities.Length; i < iMax; i++)
            {
                PartitionTargets(commanderEntities[i], consistencyRecord);
            }

            entityProcess.EntitySystem.Query().HasAll<TargetEntityCollection>().Do(mPartitionAction, consistencyRecord);
        }

        private void PartitionTargets(Entity<Sim> commanderEntity, IConsistencyRecord consistencyRecord)
        {
            TargetEntityCollection collection = commanderEntity.GetComponent<TargetEntityCollection>();

            for (int i = 0, iMax = collection.TargetPartitions.Count; i < iMax; i++)
            {
                PrioritizedTargetPartition targetCollection = collection.TargetPartitions[i];

                // A partition with nothing listed to move is skipped.
                if (targetCollection.PartitionSets.EntitiesToMove.Count == 0)
                {
                    continue;
                }

                // The owner of the first listed entity is taken as the destination for the whole
                // list. This works because ApplyPartitionSets lists only one other owner's
                // entities per partition per tick.
                Entity<Sim> holder = GetTargetEntityCollectionOwner(targetCollection.PartitionSets.EntitiesToMove[0]);
                TargetEntityCollection targetEntityCollection = holder.GetComponent<TargetEntityCollection>();
                // The destination partition has the same priority as the source, because every
                // collection has one partition per shared priority.
                PrioritizedTargetPartition targetPartitionForPriority = GetTargetPartitionForPriority(targetEntityCollection, targetCollection.AttackTargetPriority);

                for (int j = 0, jMax = targetCollection.PartitionSets.EntitiesToMove.Count; j < jMax; j++)
                {
                    Entity<Sim> collidable = targetCollection.PartitionSets.EntitiesToMove[j];

                    mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, nameof(TargetPartitioning.MoveEntity));

                    TargetPartitioning.MoveEntity(
                        collidable,
                        targetCollection,
                        targetEntityCollection,
                        targetPartitionForPriority);

                    mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, nameof(TargetPartitioning.MoveEntity));
                }
            }
        }

        private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            // Every entity that exists when the slot commanders are set up is scanned once.
            BBIHashSet<Entity<Sim>> addedEntities = new BBIHashSet<Entity<Sim>>();
            addedEntities.AddCollection(mEntitySystem.Query().ToArray());

            for (int i = 0, iMax = addedEntities.Count; i < iMax; i++)
            {
                Entity<Sim> entity = addedEntities[i];

                // Only entities that have a targetable component and that InteractionHelper also
                // accepts are registered.
                if (!entity.Has<TargetableComponent>() || 
                    !InteractionHelper.IsTargetable(entity))
                {
                    continue;
                }

                // Registered with partitions off, so the entity joins only the commanderless list.
                // The next ApplyPartitionSets either places it there or lists it to move to its
                // commander.
                AddTargetableEntity(entity, mCommanderlessTargets, false);
            }
        }

        private void OnTargetableCreated(TargetableCreatedEvent ev)
        {
            // Registered like the entities above, but without the targetable checks.
            AddTargetableEntity(ev.Entity, mCommanderlessTargets, false);
        }

        private void OnEntitySuspensionStateChanged(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.SuspensionEntity;

            if (!entity.Has<TargetableComponent>() || 
                !InteractionHelper.IsTargetable(entity))
            {
                return;
            }

            // Suspension takes the entity out of its commander's collection and resumption puts it
            // back. The Null holder lets FindTargetCollectionForPriority pick that collection.
            bool shouldBeSuspended = ev.NewSuspensionState == SuspensionStateChange.Suspend;
            mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, shouldBeSuspended ? nameof(RemoveTargetableEntity) : nameof(AddTargetableEntity));

            if (shouldBeSuspended)
            {
                RemoveTargetableEntity(entity, Entity<Sim>.Null, true);
            }
            else
            {
                AddTargetableEntity(entity, Entity<Sim>.Null, true);
            }

            mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, shouldBeSuspended ? nameof(RemoveTargetableEntity) : nameof(AddTargetableEntity));
        }

        private void OnEntitiesAboutToDieEvent(EntitiesKilledEvent ev)
        {
            // Only the killed entities, the keys of the event's map, are taken.
            Entity<Sim>[] entitiesThatDied = ev.KilledEntities.Select(pair => pair.Key).ToArray();

            for (int i = 0, iMax = entitiesThatDied.Length; i < iMax; i++)
            {
                Entity<Sim> entity = entitiesThatDied[i];

                if (!InteractionHelper.IsTargetable(entity))
                {
                    continue;
                }

                mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));

                RemoveTargetableEntity(entity, Entity<Sim>.Null, true);

                mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));
            }
        }

        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // Continues only for an entity that leaves the Completed stage for any stage other
            // than Shutdown.
            if (ev.NewStage == EntityLifetimeStage.Shutdown ||
                ev.PreviousStage != EntityLifetimeStage.Completed)
            {
                return;
            }

            Entity<Sim> entity = ev.UpdatedEntity;

            if (!InteractionHelper.IsTargetable(entity))
            {
                return;
            }

            TargetableComponent targetableComponent = entity.GetComponent<TargetableComponent>();

            // Suspended entities and those blocked by a missing dependency are not added.
            if (targetableComponent.IsSuspendedFacet.Value || 
                mRequirementValidator.IsBlockedByMissingDependency(entity))
            {
                return;
            }

            mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));

            AddTargetableEntity(entity, Entity<Sim>.Null, true);

            mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));
        }

        private void OnCommanderOwnershipChanged(CommanderOwnershipChangedEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.OwnedEntity;

            if (!InteractionHelper.IsTargetable(entity))
            {
                return;
            }

            Entity<Sim> oldHolder = ev.OldCommander;
            Entity<Sim> newHolder = ev.NewCommander;

            mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));
            // Removed from the old commander's collection and then added to the new one, each with
            // partition updates. An invalid commander on either side falls back as in
            // FindTargetCollectionForPriority.
            RemoveTargetableEntity(entity, oldHolder, true);
            mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));

            mProfiler.BeginSample(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));
            AddTargetableEntity(ev.OwnedEntity, newHolder, true);
            mProfiler.EndSample(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));
        }

        /// <summary>
        /// A target whose commander is missing or invalid belongs to the commanderless holder.
        /// </summary>
        private Entity<Sim> GetTargetEntityCollectionOwner(Entity<Sim> targetableEntity)
        {
            if (targetableEntity.TryGetComponent(out CommanderOwnership<Sim> oc) && 
                oc.CommanderEntity.IsValid)
            {
                return oc.CommanderEntity;
            }

            return mCommanderlessTargets;
        }

        private TargetEntityCollection AttachTargetEntityCollectionComponent(Entity<Sim> targetCollectionHolder)
        {
            TargetEntityCollection ret;

            // Returns the holder's TargetEntityCollection component when it has one. Otherwise the
            // value TryGet yields is set on the holder and returned.
            if (targetCollectionHolder.TryGetComponent<TargetEntityCollection>(out TargetEntityCollection targetEntityCollection))
            {
                ret = targetEntityCollection;
            }
            else if (targetCollectionHolder.TryGet(out ret))
            {
                targetCollectionHolder.Set(ret);
            }

            return ret;
        }

        private void AddTargetableEntity(Entity<Sim> targetableEntity, Entity<Sim> targetCollectionHolder, bool updatePartition)
        {
            TargetCollectionForPriorityResult targetCollectionForPriority = FindTargetCollectionForPriority(targetableEntity, targetCollectionHolder);

            // A null collection comes from the default result of FindTargetCollectionForPriority,
            // meaning no valid holder was found.
            if (targetCollectionForPriority.TargetCollection == null)
            {
                // units that explicitly denote they should not be added to a collection wont have one to contribute to
                // example: objectives
                return;
            }

            AddTargetableEntity(targetableEntity, targetCollectionForPriority, updatePartition);
        }

        private void AddTargetableEntity(Entity<Sim> targetableEntity, TargetCollectionForPriorityResult targetCollectionForPriority, bool updatePartition)
        {
            // The position is taken up front only for a static entity with a non-zero position
            // during a partition update. Every other case resolves its position further down.
            bool hasStaticTargetable = updatePartition && 
                                       mEntityProximityService.GetProximity(targetableEntity) == EntityProximityService.ProximityResult.Static && 
                                       PositionComponent.GetPosition2(targetableEntity) != Vector2.zero;

            Vector2 position = Vector2.zero;

            if (hasStaticTargetable)
            {
                position = PositionComponent.GetPosition2(targetableEntity);
            }

            // The entity joins the priority list on every path, with or without partition updates.
            targetCollectionForPriority.TargetsForPriority.Add(targetableEntity);

            bool targetableComponentExists = targetableEntity.TryGet(out TargetableComponent tc);
            // PriorityExists becomes true only when the entity has a targetable component and
            // neither suspension flag is set. Dirty counts the change, and Set writes the
            // component back.
            tc.PriorityExists.Value = targetableComponentExists && !(tc.IsSuspendedFacet.Value || tc.IsSuspendedCommander.Value);
            tc.Dirty++;

            targetableEntity.Set(tc);

            // With updatePartition false, only the list and the targetable component change.
            if (!updatePartition)
            {
                return;
            }

            EntityProximityService.ProximityResult proximityResult = mEntityProximityService.GetProximity(targetableEntity);
            // Queued in the add set of the partition that FindPartitionFor picks for this
            // proximity; the partition itself changes in ApplyPartitionSets.
            targetCollectionForPriority.TargetCollection.TargetPartitions.FindPartitionFor(targetableEntity, proximityResult).PartitionSets.EntitiesToAdd.AddLast(targetableEntity);

            // Here a static entity had position zero and keeps it, a mobile one uses its
            // PositionComponent, and an entity with neither skips the registration below.
            if (!hasStaticTargetable)
            {
                if (proximityResult == EntityProximityService.ProximityResult.Static)
                {
                    position = PositionComponent.GetPosition2(targetableEntity);
                }
                else if (targetableEntity.TryGetComponent(out PositionComponent pfmc))
                {
                    position = pfmc.Position2;
                }
                else
                {
                    return;
                }
            }

            TargetEntityCollection targetCollection = targetCollectionForPriority.TargetCollection;
            PrioritizedTargetPartition targetCollectionForPriorityPartition = GetTargetPartitionForPriority(targetCollectionForPriority.TargetCollection, targetCollectionForPriority.TargetPriority);

            PrioritizedTargetPartition targetCollectionForPrioritySearchCandidate = 
                TargetPartitioning.GetTargetPartitionToSearch(collection: in targetCollection, targetCollectionForPriority.TargetPriority);

            // Walks the partitions that GetTargetPartitionToSearch yields, starting from the
            // target's own priority, until it returns null. The partition of that priority records
            // the target by position, and every other partition it yields records the target as
            // adjacent.
            while (targetCollectionForPrioritySearchCandidate != null)
            {
                if (targetCollectionForPrioritySearchCandidate == targetCollectionForPriorityPartition)
                {
                    targetCollectionForPriorityPartition.AddTargetByPosition(targetableEntity, position);
                }
                else
                {
                    targetCollectionForPrioritySearchCandidate.AddAdjacentTarget(targetableEntity, position);
                }

                // The next candidate is sought from the priority of the partition just visited.
                targetCollectionForPrioritySearchCandidate = TargetPartitioning.GetTargetPartitionToSearch(collection: in targetCollection, targetCollectionForPrioritySearchCandidate.AttackTargetPriority);
            }
        }

        private void RemoveTargetableEntity(Entity<Sim> targetableEntity, Entity<Sim> targetCollectionHolder, bool updatePartition)
        {
            TargetCollectionForPriorityResult targetCollectionForPriorityResult = FindTargetCollectionForPriority(targetableEntity, targetCollectionHolder);

            if (targetCollectionForPriorityResult.TargetCollection == null)
            {
                return;
            }

            RemoveTargetableEntity(targetableEntity, targetCollectionForPriorityResult, updatePartition);
        }

        private void RemoveTargetableEntity(Entity<Sim> targetableEntity, TargetCollectionForPriorityResult targetCollectionForPriorityResult, bool updatePartition)
        {
            // An entity that is not in the list changes nothing, so a repeated removal has no
            // effect.
            if (!targetCollectionForPriorityResult.TargetsForPriority.Remove(targetableEntity))
            {
                return;
            }

            if (targetableEntity.TryGet(out TargetableComponent tc))
            {
                // Marked as having no priority entry, then counted and written back as in
                // AddTargetableEntity.
                tc.PriorityExists.Value = false;
                tc.Dirty++;

                targetableEntity.Set(tc);
            }

            if (!updatePartition)
            {
                return;
            }

            EntityProximityService.ProximityResult proximityResult = mEntityProximityService.GetProximity(targetableEntity);
            // Queued for removal; the partition drops the entity in ApplyPartitionSets.
            targetCollectionForPriorityResult.TargetCollection.TargetPartitions.FindPartitionFor(targetableEntity, proximityResult).PartitionSets.EntitiesToRemove.AddLast(targetableEntity);
        }

        private TargetCollectionForPriorityResult FindTargetCollectionForPriority(Entity<Sim> targetableEntity, Entity<Sim> targetCollectionHolder)
        {
            // A null holder means the collection of the target's commander is used (the
            // commanderless one when it has none).
            targetCollectionHolder = !targetCollectionHolder.IsValid ? 
                                     GetTargetEntityCollectionOwner(targetableEntity) : 
                                     targetCollectionHolder;

            // If the holder is still invalid after the fallback, the default result with its null
            // collection tells callers to stop.
            if (!targetCollectionHolder.IsValid)
            {
                return default;
            }

            TargetEntityCollection targetCollection = targetCollectionHolder.GetComponent<TargetEntityCollection>();
            TargetableComponent target = targetableEntity.GetComponent<TargetableComponent>();
            byte targetPriority = target.Priority;

            // The Dictionary indexer throws KeyNotFoundException for a priority that is not in
            // mTargetPriorities.
            Collection<Entity<Sim>> targetsForPriority = targetCollection.TargetsByPriority[targetPriority];

            return new TargetCollectionForPriorityResult(targetCollection, targetsForPriority, targetPriority);
        }

        private PrioritizedTargetPartition GetTargetPartitionForPriority(TargetEntityCollection targetEntityCollection, byte priority)
        {
            TargetEntityCollection collection = targetEntityCollection;
            // Finds the partition whose priority equals the given one; each collection has one
            // partition per priority.
            PrioritizedTargetPartition access = collection.TargetPartitions.Find(partition => partition.AttackTargetPriority == priority);

            return access;
        }

        /// <summary>
        /// A new commander gets its target entity collection, one partition per priority over the
        /// map.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCommanderCreatedEvent(CommanderCreatedEvent<Sim> ev)
        {
            Entity<Sim> commander = ev.CreatedEntityCommander;
            // Guarded so that a repeated event does not replace a collection that already holds
            // targets.
            if (commander.IsValid && !commander.HasComponent<TargetEntityCollection>())
            {
                commander.AddComponent(TargetEntityCollection.Reserve(mRTSGameMap.GridRect.ToWorldRect(), mTargetPriorities));
            }
        }

        /// <summary>
        /// Each frame, for each holder's partitions: the entities waiting to leave or to be placed
        /// are taken out or placed where they stand; the listed entities of another commander wait
        /// to move to its collection (one commander's at a time, so a batch shares its commander),
        /// those not yet placed or that move are placed where they stand now, and those gone are
        /// dropped; the collection's checksum joins the frame's record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPartitionSets(Entity<Sim> holder, IConsistencyRecord consistencyRecord)
        {
            TargetEntityCollection collection = holder.GetComponent<TargetEntityCollection>();

            for (int i = 0, iMax = collection.TargetPartitions.Count; i < iMax; i++)
            {
                PrioritizedTargetPartition partition = collection.TargetPartitions[i];
                PrioritizedTargetPartition.PartitionSetCollection sets = partition.PartitionSets;

                // Queued removals are applied before queued additions.
                for (int j = 0; j < sets.EntitiesToRemove.Count; j++)
                {
                    partition.Partition.Remove(sets.EntitiesToRemove[j]);
                }

                for (int j = 0; j < sets.EntitiesToAdd.Count; j++)
                {
                    // Source and destination are the same partition here, so the entity is placed
                    // where it stands.
                    TargetPartitioning.MoveEntity(sets.EntitiesToAdd[j], partition, collection, partition);
                }

                // Cleared before the scan below, so the move list that the scan fills survives
                // until PartitionTargets reads it on the next tick.
                sets.Clear();

                Collection<Entity<Sim>> targets = collection.TargetsByPriority[partition.AttackTargetPriority];
                // The first foreign owner met fixes the destination, and entities owned by yet
                // another commander stay in the list for a later tick. Example: if holder A's list
                // holds x owned by B, y owned by C and z owned by B, then x and z are listed to
                // move to B and y stays.
                Entity<Sim> destination = Entity<Sim>.Null;
                for (int j = 0; j < targets.Count; j++)
                {
                    Entity<Sim> entity = targets[j];
                    Entity<Sim> owner = entity.IsValid ? GetTargetEntityCollectionOwner(entity) : Entity<Sim>.Null;

                    // Invalid entities leave both the partition and the list. The j-- makes the
                    // loop revisit the index that now holds the next entry.
                    if (!entity.IsValid || (owner != holder && destination.IsValid && owner != destination))
                    {
                        if (!entity.IsValid)
                        {
                            partition.Partition.Remove(entity);
                            targets.RemoveAt(j--);
                        }
                        continue;
                    }

                    if (owner != holder)
                    {
                        destination = owner;
                        targets.RemoveAt(j--);
                        sets.EntitiesToMove.Add(entity);
                    }
                    else if (!partition.Partition.Contains(entity) ||
                             mEntityProximityService.GetProximity(entity) == EntityProximityService.ProximityResult.Mobile)
                    {
                        // The holder's own entities are placed when they are not yet in the
                        // partition, and re-placed every tick while they are mobile.
                        TargetPartitioning.MoveEntity(entity, partition, collection, partition);
                    }
                }
            }

            // A null record skips the checksum.
            consistencyRecord?.AddElement(sTargetEntityCollectionLabel, collection.GetChecksum());
        }

        /// <summary>
        /// Result of FindTargetCollectionForPriority: the holder's collection, its list for the
        /// target's priority, and that priority. The default value has a null collection.
        /// </summary>
        private struct TargetCollectionForPriorityResult
        {
            public readonly Collection<Entity<Sim>> TargetsForPriority;
            public readonly TargetEntityCollection TargetCollection;

            public readonly byte TargetPriority;

            public TargetCollectionForPriorityResult(TargetEntityCollection targetCollection, 
                                                     Collection<Entity<Sim>> targetsForPriority, 
                                                     byte targetPriority)
            {
                TargetCollection = targetCollection;
                TargetsForPriority = targetsForPriority;
                TargetPriority = targetPriority;
            }
        }
    }
}
