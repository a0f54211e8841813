/*
 * Collision checks run in two passes over one list of displaced entities gathered at the start of
 * the tick: first every entity pass, then every map pass. The entity pass records each contact in
 * the displacement's HitEntities so that later ticks skip it, while the map pass keeps no such
 * record. The wall tag and the map come from bound services: with no map bound the map pass does
 * nothing, and with no wall tag every contact fires the hit-entity trigger.
 */
namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Map;
    using Carbon.Core.Pathfinding;
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Services;

    /// <summary>
    /// Each tick, checks displaced entities against other entities and walls, then against the
    /// map's blocked cells, and fires the matching displacement triggers.
    /// </summary>
    public class DisplacementCollisionProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<RTSGameMap>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DisplacementCollisionProcessor()
            : base(SimProfilerCategory.Movement, nameof(DisplacementCollisionProcessor))
        {
            // The delegates are created once here and reused every tick, since converting a method
            // group to a delegate allocates a new delegate each time.
            mProcessEntityCollisionsDelegate = ProcessEntityCollisions;
            mProcessMapCollisionsDelegate = ProcessMapCollisions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The entity process itself serves as the broadcaster for every trigger fired here.
            mEventBroadcaster = entityProcess;
            // The displacements it checks come from their pool.
            DisplacementComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The list is reused across ticks, so it is emptied before the new snapshot is taken.
            mDisplacedEntities.Clear();
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<DisplacementComponent>())
            {
                mDisplacedEntities.Add(entity);
            }

            for (int i = 0; i < mDisplacedEntities.Count; ++i)
            {
                mProcessEntityCollisionsDelegate(mDisplacedEntities[i], entityProcess);
            }

            for (int i = 0; i < mDisplacedEntities.Count; ++i)
            {
                mProcessMapCollisionsDelegate(mDisplacedEntities[i], entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEntityCollisions(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var displacement = entity.GetComponent<DisplacementComponent>();

            if(null == displacement || !entity.HasComponent<PositionComponent>())
            {
                return;
            }

            // The displaced entity's footprint is a circle at its 2D position with its mover
            // radius.
            var podArea = new Circle(PositionComponent.GetPosition2(entity), MoverHelper.GetRadius(entity));

            // The filter skips the entity itself and entities already listed in HitEntities; an
            // entity is hit once per displacement.
            foreach (var collidingWithEntity in entityProcess.EntitySystem.Query().HasAll<PositionComponent>())
            {
                if (collidingWithEntity == entity || displacement.HitEntities.Contains(collidingWithEntity))
                {
                    continue;
                }

                var otherArea = new Circle(PositionComponent.GetPosition2(collidingWithEntity), MoverHelper.GetRadius(collidingWithEntity));
                // Only a positive distance between the circles is skipped; a distance of zero or
                // less counts as contact, so circles that just touch collide.
                if (Circle.Distance(podArea, otherArea) > Real.Zero)
                {
                    continue;
                }

                // Hits are gathered first, and their triggers fire only after the query loop ends,
                // so no event is broadcast while the query is being enumerated.
                mHitScratchpad.Add(collidingWithEntity);
            }

            for (int i = 0; i < mHitScratchpad.Count; ++i)
            {
                var collidingWithEntity = mHitScratchpad[i];
                // The hit is recorded before any trigger fires, so the same displacement never
                // hits this entity again, whether it is a wall or not.
                displacement.HitEntities.Add(collidingWithEntity);

                // A wall fires only the hit-wall trigger. Without a wall tag bound, nothing counts
                // as a wall.
                if(EntityIsWall(collidingWithEntity, mWallTag))
                {
                    DisplacementHelpers.TriggerEventResponse
                    (
                        displacement.EventTriggers,
                        DisplacementTriggerEventID.OnHitWall,
                        entity,
                        displacement.Creator,
                        entity,
                        Target<Sim>.Create(collidingWithEntity),
                        mEventBroadcaster
                    );

                    continue;
                }

                // Any other contact fires the hit-entity trigger, with the displaced entity as
                // principal and the hit entity as accessory.
                DisplacementHelpers.TriggerEventResponse
                (
                    displacement.EventTriggers,
                    DisplacementTriggerEventID.OnHitEntity,
                    entity,
                    displacement.Creator,
                    entity,
                    Target<Sim>.Create(collidingWithEntity),
                    mEventBroadcaster
                );
            }

            // Emptied so that the next displaced entity starts with no hits carried over from this
            // one.
            mHitScratchpad.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessMapCollisions(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var displacement = entity.GetComponent<DisplacementComponent>();

            // Skips when no map is bound, when the map has no pathability data, or when the entity
            // has no position.
            if(null == displacement || mGameMap?.Pathability == null || !entity.HasComponent<PositionComponent>())
            {
                return;
            }

            var position = PositionComponent.GetPosition2(entity);
            // PathfindingSimHelper picks the layer per entity, and the blocked test below reads
            // that layer.
            var pathfindingGridLayer = PathfindingSimHelper.GetPathfindingGridLayer(entity, mGameMap);

            // A cell the entity's kind cannot enter (or a place off the map) is prohibitive
            // terrain: the push hits it as a wall.
            if(pathfindingGridLayer.IsBlocked(mGameMap.GridRect.GetCellID(position)))
            {
                // Fires on every tick the entity stands on a blocked cell, since nothing records
                // an earlier map hit; the accessory is the displaced entity itself.
                DisplacementHelpers.TriggerEventResponse
                (
                    displacement.EventTriggers,
                    DisplacementTriggerEventID.OnHitWall,
                    entity,
                    displacement.Creator,
                    entity,
                    Target<Sim>.Create(entity),
                    mEventBroadcaster
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsWall(Entity<Sim> collidingWith, Tag wallTag)
        {
            // Returns false when no wall tag is bound or the entity has no tags component, so such
            // entities are never walls.
            return wallTag != null && collidingWith.TryGetComponent(out TagsComponent<Sim> tags) && tags.Contains(wallTag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            // mWallTag stays null when the game names no wall tag.
            mWallTag = service.WallTag?.Resolved;
        }

        /// <summary>
        /// Unbinding keeps the wall tag that was resolved at bind time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            // Once the map is cleared, ProcessMapCollisions returns early until a map is bound
            // again.
            mGameMap = null;
        }

        private Tag mWallTag = null;

        private RTSGameMap mGameMap;

        private IEventBroadcaster mEventBroadcaster;

        /// <summary>
        /// Snapshot of displaced entities for the current tick, refilled at the start of each
        /// DoProcess.
        /// </summary>
        private readonly Collection<Entity<Sim>> mDisplacedEntities = new Collection<Entity<Sim>>();
        /// <summary>
        /// Per-entity hit list, filled during the position query and empty between entities.
        /// </summary>
        private readonly Collection<Entity<Sim>> mHitScratchpad = new Collection<Entity<Sim>>();

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>> mProcessEntityCollisionsDelegate;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>> mProcessMapCollisionsDelegate;
    }

}
