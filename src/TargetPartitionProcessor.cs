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

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps targetable entities grouped by commander and priority, and applies partition moves
    /// between commanders each tick.
    /// </summary>
    public sealed class TargetPartitionProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<Core.Map.RTSGameMap>, IUse<IAttributeDatabase>
    {
        private static readonly Name sTargetEntityCollectionLabel = nameof(sTargetEntityCollectionLabel);

        private readonly EntityProximityService mEntityProximityService;
        private readonly SimRequirementValidator mRequirementValidator;

        private Entity<Sim> mCommanderlessTargets;
        private BBIHashSet<byte> mTargetPriorities;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mPartitionAction;

        private GameAttributes mGameAttributes;
        private Core.Map.RTSGameMap mRTSGameMap;

        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;

        void IUse<Core.Map.RTSGameMap>.Bind(Core.Map.RTSGameMap service) => mRTSGameMap = service;
        void IUse<Core.Map.RTSGameMap>.Unbind(Core.Map.RTSGameMap service) => mRTSGameMap = null;

        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service) => mRequirementValidator.Initialize(service);
        void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service) => mRequirementValidator.Shutdown();

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mTargetPriorities = new BBIHashSet<byte>();
            foreach (SimCreationPayload.TargetPriorityData data in entityProcess.SimState.TargetPriorities)
            {
                mTargetPriorities.Add(data.Priority);
            }

            Core.Grid.GridRect mapBounds = mRTSGameMap.ActiveGameMapScope.HeightMap.GridRect;

            // Entities with no commander are collected under this owner entity, which is made at
            // start.
            mCommanderlessTargets = entityProcess.SimState.CreateEntityOwner();
            TargetEntityCollection collection = TargetEntityCollection.Reserve(mapBounds.Area, mTargetPriorities);
            mCommanderlessTargets.Set(collection);

            IEventBroadcaster broadcaster = entityProcess.SimRoot.Broadcaster;
            broadcaster.Subscribe<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            broadcaster.Subscribe<TargetableCreatedEvent>(OnTargetableCreated);
            broadcaster.Subscribe<EntitySuspensionStateChangedEvent<Sim>>(OnEntitySuspensionStateChanged);
            broadcaster.Subscribe<BuffCalculatedEvent<Sim>>(OnBuffCalculatedEvent);
            broadcaster.Subscribe<EntitiesAboutToDieEvent>(OnEntitiesAboutToDieEvent);
            broadcaster.Subscribe<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            broadcaster.Subscribe<CommanderOwnershipChangedEvent<Sim>>(OnCommanderOwnershipChanged);

            // The slot-commanders event is only wanted during setup, so it is unsubscribed once
            // processing completes.
            entityProcess.AddProcessingCompleteAction(() => broadcaster.Unsubscribe<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent));
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mCommanderlessTargets.Release();
            mTargetPriorities.Release();
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            Entity<Sim>[] commanderEntities = Architype.TargetPartitioning.MatchingEntitiesAsSpan;
            for (int i = 0, iMax = commanderEntities.Length; i < iMax; i++)
            {
                PartitionTargets(commanderEntities[i], consistencyRecord);
            }

            ChecksumToEntities(commanderEntities, mPartitionAction, consistencyRecord);
        }

        private void PartitionTargets(Entity<Sim> commanderEntity, IConsistencyRecord consistencyRecord)
        {
            TargetEntityCollection collection = commanderEntity.Require<TargetEntityCollection>();

            for (int i = 0, iMax = collection.TargetPartitions.Count; i < iMax; i++)
            {
                PrioritizedTargetPartition targetCollection = collection.TargetPartitions[i];

                // The owner of the first entity to move is taken as the destination for the whole
                // batch, so a batch is expected to share one commander.
                if (targetCollection.PartitionSets.EntitiesToMove.Count == 0)
                {
                    continue;
                }

                Entity<Sim> holder = GetTargetEntityCollectionOwner(targetCollection.PartitionSets.EntitiesToMove[0]);
                TargetEntityCollection targetEntityCollection = holder.Require<TargetEntityCollection>();
                PrioritizedTargetPartition targetPartitionForPriority = GetTargetPartitionForPriority(targetEntityCollection, targetCollection.Priority);

                for (int j = 0, jMax = targetCollection.PartitionSets.EntitiesToMove.Count; j < jMax; j++)
                {
                    Entity<Sim> collidable = targetCollection.PartitionSets.EntitiesToMove[j];

                    ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(TargetPartitioning.MoveEntity));

                    TargetPartitioning.MoveEntity(
                        collidable,
                        targetCollection,
                        targetEntityCollection,
                        targetPartitionForPriority);

                    ProfileEnd();
                }
            }
        }

        private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            BBIHashSet<Entity<Sim>> addedEntities = ev.TargetEntity.Require<FacetAllEntitiesComponent>().AddedEntities;

            for (int i = 0, iMax = addedEntities.Count; i < iMax; i++)
            {
                Entity<Sim> entity = addedEntities[i];

                // Entities that are not targetable or fail the targetable requirements are
                // skipped; the rest start without a partition update.
                if (!entity.TypeInfo.Support.Has<TargetableComponent>() || 
                    !mRequirementValidator.MeetsRequirements(entity, out TargetRequirements _, SimRequirementLimit.Targetable))
                {
                    continue;
                }

                AddTargetableEntity(entity, mCommanderlessTargets, false);
            }
        }

        private void OnTargetableCreated(TargetableCreatedEvent ev)
        {
            AddTargetableEntity(ev.TargetEntity, mCommanderlessTargets, false);
        }

        private void OnEntitySuspensionStateChanged(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.TargetEntity;

            if (!entity.Has<TargetableComponent>() || 
                !mRequirementValidator.MeetsRequirements(entity, out TargetRequirements _, SimRequirementLimit.Targetable))
            {
                return;
            }

            // Suspending removes the entity and resuming adds it back; a null holder means the
            // entity's own commander is used.
            ProfileStart(SimProfilerCategory.TargetPartitionProcess, ev.ShouldBeSuspended ? nameof(RemoveTargetableEntity) : nameof(AddTargetableEntity));

            if (ev.ShouldBeSuspended)
            {
                RemoveTargetableEntity(entity, Entity<Sim>.Null, true);
            }
            else
            {
                AddTargetableEntity(entity, Entity<Sim>.Null, true);
            }

            ProfileEnd();
        }

        private void OnBuffCalculatedEvent(BuffCalculatedEvent<Sim> ev)
        {
            IEntityEventReply reply = ev.Reply;

            Entity<Sim> entity = ev.TargetEntity;
            Buff buff = ev.Buff;

            if (reply.EntityIsDead() ||
                !mRequirementValidator.MeetsRequirements(entity, out TargetRequirements requirements, SimRequirementLimit.Targetable))
            {
                return;
            }

            if (!buff.HasEffect(BuffEffects.Dead) && !buff.HasEffect(BuffEffects.Suppression))
            {
                return;
            }

            // The entity's current buffs decide if it is targetable again; the event buff only
            // decides whether this check runs.
            bool isNoLongerSuppressed = !entity.BuffComponent.HasEffect(BuffEffects.Suppression);
            bool isNoLongerDead = !entity.BuffComponent.HasEffect(BuffEffects.Dead) && 
                                  !entity.BuffComponent.HasEffect(BuffEffects.Stale);

            bool isTargetable;

            // Without the Suppression requirement, an entity must both need Alive and be no longer
            // dead to be re-added.
            if ((requirements & TargetRequirements.Suppression) != TargetRequirements.Suppression)
            {
                isTargetable = requirements.HasFlag(TargetRequirements.Alive) && isNoLongerDead;
            }
            else
            {
                isTargetable = isNoLongerSuppressed && isNoLongerDead;
            }

            if (!isTargetable)
            {
                return;
            }

            ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));

            AddTargetableEntity(entity, Entity<Sim>.Null, true);

            ProfileEnd();
        }

        private void OnEntitiesAboutToDieEvent(EntitiesAboutToDieEvent ev)
        {
            ConstSpan<Entity<Sim>> entitiesThatDied = ev.TargetEntity.Require<DeadEntitiesComponent>().GetEntitiesThatDied();

            for (int i = 0, iMax = entitiesThatDied.Length; i < iMax; i++)
            {
                Entity<Sim> entity = entitiesThatDied[i];

                if (!mRequirementValidator.MeetsRequirements(entity, out TargetRequirements _, SimRequirementLimit.Targetable))
                {
                    continue;
                }

                ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));

                RemoveTargetableEntity(entity, Entity<Sim>.Null, true);

                ProfileEnd();
            }
        }

        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only the exit from the Complete stage re-adds an entity, and only when it is not
            // suspended or blocked by a missing dependency.
            if (ev.TransitionType != EntityLifetimeStageEvent<Sim>.Transition.Exit ||
                ev.LifetimeStage != LifetimeStage.Complete)
            {
                return;
            }

            Entity<Sim> entity = ev.TargetEntity;

            if (!mRequirementValidator.MeetsRequirements(entity, out TargetRequirements _, SimRequirementLimit.Targetable))
            {
                return;
            }

            TargetableComponent targetableComponent = entity.Require<TargetableComponent>();

            if (targetableComponent.IsSuspendedFacet.Value || 
                mRequirementValidator.IsBlockedByMissingDependency(entity))
            {
                return;
            }

            ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));

            AddTargetableEntity(entity, Entity<Sim>.Null, true);

            ProfileEnd();
        }

        private void OnCommanderOwnershipChanged(CommanderOwnershipChangedEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.TargetEntity;

            if (!mRequirementValidator.MeetsRequirements(entity, out TargetRequirements _, SimRequirementLimit.Targetable))
            {
                return;
            }

            Entity<Sim> oldHolder = ev.OldCommander;
            Entity<Sim> newHolder = ev.NewCommander;

            ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(RemoveTargetableEntity));
            // Removal from the old commander happens before adding to the new one, so the entity
            // is never listed under both.
            RemoveTargetableEntity(entity, oldHolder, true);
            ProfileEnd();

            ProfileStart(SimProfilerCategory.TargetPartitionProcess, nameof(AddTargetableEntity));
            AddTargetableEntity(ev.TargetEntity, newHolder, true);
            ProfileEnd();
        }

        /// <summary>
        /// An entity with no OwnershipComponent or no commander falls back to the commanderless
        /// collection.
        /// </summary>
        private Entity<Sim> GetTargetEntityCollectionOwner(Entity<Sim> targetableEntity)
        {
            if (targetableEntity.TryGetNow(out OwnershipComponent oc) && 
                oc.Commander.IsNotNull)
            {
                return oc.Commander;
            }

            return mCommanderlessTargets;
        }

        private TargetEntityCollection AttachTargetEntityCollectionComponent(Entity<Sim> targetCollectionHolder)
        {
            TargetEntityCollection ret;

            if (targetCollectionHolder.TryGetNow<TargetEntityCollection>(out TargetEntityCollection targetEntityCollection))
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

            // A null collection means no holder was found, and such entities are left out of every
            // collection.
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
            // A static entity at the origin is treated as having no known position yet, and its
            // position is looked up below instead.
            bool hasStaticTargetable = updatePartition && 
                                       targetableEntity.Has<StaticComponent>() && 
                                       targetableEntity.Get<TransformComponent>().Position != Vector2.zero;

            Vector2 position = Vector2.zero;

            if (hasStaticTargetable)
            {
                position = targetableEntity.Require<TransformComponent>().Position;
            }

            // The entity is added to the priority list even when the partition is not updated, so
            // list and partition can differ until the next move.
            targetCollectionForPriority.TargetsForPriority.Add(targetableEntity);

            bool targetableComponentExists = targetableEntity.TryGet(out TargetableComponent tc);
            // TargetableComponent is read even if the entity lacks one; PriorityExists is then
            // false.
            tc.PriorityExists.Value = targetableComponentExists && !(tc.IsSuspendedFacet.Value || tc.IsSuspendedCommander.Value);
            tc.Dirty++;

            targetableEntity.Set(tc);

            if (!updatePartition)
            {
                return;
            }

            EntityProximityService.ProximityResult proximityResult = mEntityProximityService.GetProximity(targetableEntity);
            targetCollectionForPriority.TargetCollection.TargetPartitions.FindPartitionFor(targetableEntity, proximityResult).PartitionSets.EntitiesToAdd.AddLast(targetableEntity);

            if (!hasStaticTargetable)
            {
                if (proximityResult == EntityProximityService.ProximityResult.Static)
                {
                    position = targetableEntity.Require<TransformComponent>().Position;
                }
                else if (targetableEntity.TryGetNow(out PathfindingMoverComponent pfmc))
                {
                    position = pfmc.Position;
                }
                else
                {
                    // An entity with no static position and no pathfinding mover is left out of
                    // adjacency lists.
                    return;
                }
            }

            TargetEntityCollection targetCollection = targetCollectionForPriority.TargetCollection;
            PrioritizedTargetPartition targetCollectionForPriorityPartition = targetCollectionForPriority.TargetCollection.TargetPartitions[targetCollectionForPriority.TargetPriority];

            PrioritizedTargetPartition targetCollectionForPrioritySearchCandidate = 
                TargetPartitioning.GetTargetPartitionToSearch(collection: in targetCollection, targetCollectionForPriority.TargetPriority);

            // Goes through every partition returned by the search order; the entity's own priority
            // gets a positional add and others get an adjacent-target add.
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

                targetCollectionForPrioritySearchCandidate = TargetPartitioning.GetTargetPartitionToSearch(collection: in targetCollection, targetCollectionForPrioritySearchCandidate.Priority);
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
            // A removal of an entity that is not listed is ignored, so removing twice does
            // nothing.
            if (!targetCollectionForPriorityResult.TargetsForPriority.Remove(targetableEntity))
            {
                return;
            }

            if (targetableEntity.TryGet(out TargetableComponent tc))
            {
                tc.PriorityExists.Value = false;
                tc.Dirty++;

                targetableEntity.Set(tc);
            }

            if (!updatePartition)
            {
                return;
            }

            EntityProximityService.ProximityResult proximityResult = mEntityProximityService.GetProximity(targetableEntity);
            targetCollectionForPriorityResult.TargetCollection.TargetPartitions.FindPartitionFor(targetableEntity, proximityResult).PartitionSets.EntitiesToRemove.AddLast(targetableEntity);
        }

        private static TargetCollectionForPriorityResult FindTargetCollectionForPriority(Entity<Sim> targetableEntity, Entity<Sim> targetCollectionHolder)
        {
            // A null holder means the target's commander is used, which requires an
            // OwnershipComponent.
            targetCollectionHolder = targetCollectionHolder.IsNull ? 
                                     targetableEntity.Require<OwnershipComponent>().Commander : 
                                     targetCollectionHolder;

            if (targetCollectionHolder.IsNull)
            {
                return default;
            }

            TargetEntityCollection targetCollection = targetCollectionHolder.Require<TargetEntityCollection>();
            TargetableComponent target = targetableEntity.Require<TargetableComponent>();
            byte targetPriority = target.Priority;

            // The indexer throws when the target's priority was not among the configured
            // priorities.
            Collection<Entity<Sim>> targetsForPriority = targetCollection.TargetsByPriority[targetPriority];

            return new TargetCollectionForPriorityResult(targetCollection, targetsForPriority, targetPriority);
        }

        private PrioritizedTargetPartition GetTargetPartitionForPriority(TargetEntityCollection targetEntityCollection, byte priority)
        {
            TargetEntityCollection collection = targetEntityCollection;
            PrioritizedTargetPartition.IndexAccessor access = collection.TargetPartitions.Live.LocateGroup(priority);

            // Returns null when no partition exists for that priority.
            return access.IsNull ? 
                   null : 
                   access.Entry;
        }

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
