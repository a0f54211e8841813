using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps moving entities at the right height over the terrain each tick; an entity is set on
    /// request and when it is completed, and then only moving ones are stepped. A mover on the
    /// ground stands on it, one with a height tier offset climbs or sinks to that tier at its
    /// vertical speed, and a mover in three dimensions keeps its own height.
    /// </summary>
    public sealed class RTSHeightProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        /// <summary>
        /// How an entity's height follows the terrain.
        /// </summary>
        private enum HeightType
        {
            _2DMoverGroundHeight,
            _2DMoverOffsetHeight,
            _3DMoverGroundClearanceHeight
        }

        // MinHeight is used always as an offset, not direct value (over 0)
        private static readonly Name sMinHeightLabel = new Name(nameof(sMinHeightLabel));
        private static readonly Name sNextHeightLabel = new Name(nameof(sNextHeightLabel));
        private static readonly Name sVerticalSpeedLabel = new Name(nameof(sVerticalSpeedLabel));

        private GridRect mGridRect;

        private HeightGridLayer mHeightGridLayer;
        private Real mDeltaTime;

        private IEventBroadcaster mEventBroadcaster;

        private readonly Collection<Entity<Sim>> mMatchingEntities = new Collection<Entity<Sim>>();

        public RTSHeightProcessor()
            : base(SimProfilerCategory.Movement, nameof(RTSHeightProcessor))
        {
        }

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster = entityProcess;
            // Subscribed here and removed in OnShutdown; both subscriptions must stay paired so a
            // restarted process does not receive events twice.
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<SetHeightRequestEvent>(SetHeightRequestEventHandler);

            mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;
            HeightComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<SetHeightRequestEvent>(SetHeightRequestEventHandler);
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            mMatchingEntities.Clear();
            foreach (var mover in entityProcess.EntitySystem.Query().HasAll<MovementStateComponent>())
            {
                mMatchingEntities.Add(mover);
            }

            for (int i = 0, iMax = mMatchingEntities.Count; i < iMax; i++)
            {
                Entity<Sim> entity = mMatchingEntities[i];

                PositionComponent tc = entity.GetComponent<PositionComponent>();
                if (tc == null)
                {
                    continue;
                }

                // Entities that are not moving keep their height, which saves the per-type work
                // below.
                if (!IsMoving(entity))
                {
                    continue;
                }

                switch (GetHeightType(entity))
                {
                    case HeightType._2DMoverGroundHeight:
                        Set2DMoverGroundHeight(entity, consistencyRecord);
                        break;
                    case HeightType._2DMoverOffsetHeight:
                        Set2DMoverOffsetHeight(entity, consistencyRecord);
                        break;
                    case HeightType._3DMoverGroundClearanceHeight:
                        Set3DMoverGroundClearanceHeight(entity, consistencyRecord);
                        break;
                    default:
                        // Any new HeightType value must get a case here, or processing throws
                        // for every entity of that type.
                        throw new InvalidOperationException($"invalid type {GetHeightType(entity)}");
                }

                // Each moving entity's height is recorded after its step.
                consistencyRecord.AddElement(sNextHeightLabel, tc.Position3.Y.GetChecksum());
            }
        }

        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only the entry into the Completed stage counts, so an entity is set once when it is
            // fully created.
            if (ev.NewStage == EntityLifetimeStage.Completed)
            {
                Entity<Sim> entity = ev.UpdatedEntity;

                if (!entity.HasComponent<PositionComponent>() || !entity.HasComponent<MovementStateComponent>())
                {
                    return;
                }

                // resolve entities spawned on the top of a non-ground
                // e.g. another building (barracks), pallisade, or a rock
                SetHeight(entity);
            }
        }

        private void SetHeightRequestEventHandler(SetHeightRequestEvent ev)
        {
            if (ev.Entity.HasComponent<PositionComponent>())
            {
                SetHeight(ev.Entity);
            }
        }

        /// <summary>
        /// The entity stands at its height over the terrain for its type: on the ground, at its
        /// tier offset, or (in three dimensions) where it is.
        /// </summary>
        private void SetHeight(Entity<Sim> entity)
        {
            HeightComponent heightComponent = entity.GetComponent<HeightComponent>();
            PositionComponent transformComponent = entity.GetComponent<PositionComponent>();

            // Positions outside the height grid keep their height and post no change.
            if (mGridRect != null && !mGridRect.Contains(transformComponent.Position2))
            {
                return;
            }

            HeightType type = GetHeightType(entity);
            if (type == HeightType._3DMoverGroundClearanceHeight)
            {
                return;
            }

            Real height = type == HeightType._2DMoverOffsetHeight
                ? GetDesiredHeightForOffsetHeightEntity(entity, transformComponent.Position2, heightComponent)
                : GetGroundHeight(transformComponent.Position2);

            if (height == transformComponent.Position3.Y)
            {
                return;
            }

            transformComponent.Position3 = new Vector3(transformComponent.Position3.X, height, transformComponent.Position3.Z);

            mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, transformComponent.Position3));
        }

        private void Set2DMoverGroundHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            SetHeight(entity);
        }

        /// <summary>
        /// Moves an offset-height entity towards its desired height at its vertical speed per
        /// tick, and stops it once it reaches or passes that height.
        /// </summary>
        private void Set2DMoverOffsetHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            HeightComponent heightComponent = entity.GetComponent<HeightComponent>();
            PositionComponent transformComponent = entity.GetComponent<PositionComponent>();
            Real verticalSpeed = heightComponent.Speed;
            Real previousHeight = transformComponent.Position3.Y;

            Vector2 currentPos = transformComponent.Position2;

            Real desiredHeight = GetDesiredHeightForOffsetHeightEntity(entity, currentPos, heightComponent);

            Real difference = desiredHeight - previousHeight;
            consistencyRecord.AddElement(sMinHeightLabel, previousHeight.GetChecksum());
            consistencyRecord.AddElement(sVerticalSpeedLabel, verticalSpeed.GetChecksum());

            // Already there: nothing to step.
            if (difference == Real.Zero)
            {
                return;
            }

            // Example: previous 2, speed 1, DeltaTime 0.5 gives a step of 0.5; a desired height of
            // 2.2 is reached within it.
            Real step = verticalSpeed * mDeltaTime;
            Real newHeight = Real.Abs(difference) <= step
                ? desiredHeight
                : previousHeight + (difference > Real.Zero ? step : -step);

            transformComponent.Position3 = new Vector3(transformComponent.Position3.X, newHeight, transformComponent.Position3.Z);

            mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, transformComponent.Position3));
        }

        private void Set3DMoverGroundClearanceHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {

        }

        private Real GetDesiredHeightForOffsetHeightEntity(Entity<Sim> entity, Vector2 currentPosition, HeightComponent heightComponent)
        {
            Real ret;

            // Without a height grid the terrain is flat at height zero, and an offset has no tier
            // to go to.
            if (mHeightGridLayer == null)
            {
                ret = Real.Zero;
                return ret;
            }

            // Otherwise the target is the height of the tier the offset lifts the terrain's tier
            // at the current position to.
            ushort tier = mHeightGridLayer.GetHeightTier(mGridRect, currentPosition);
            ret = mHeightGridLayer.GetHeightAtTier((ushort)(tier + heightComponent.HeightTierOffset));
            return ret;
        }

        /// <summary>
        /// The terrain's height at the position; flat at zero without a height grid.
        /// </summary>
        private Real GetGroundHeight(Vector2 position)
        {
            return mHeightGridLayer != null ? mHeightGridLayer.GetHeight(mGridRect, position) : Real.Zero;
        }

        /// <summary>
        /// A mover in three dimensions keeps its own height; one with a height tier offset goes to
        /// that tier; any other stands on the ground.
        /// </summary>
        private static HeightType GetHeightType(Entity<Sim> entity)
        {
            if (entity.HasComponent<Mover3DComponent>())
            {
                return HeightType._3DMoverGroundClearanceHeight;
            }

            HeightComponent heightComponent = entity.GetComponent<HeightComponent>();
            return heightComponent != null && heightComponent.Attributes != null && heightComponent.HeightTierOffset != 0
                ? HeightType._2DMoverOffsetHeight
                : HeightType._2DMoverGroundHeight;
        }

        /// <summary>
        /// Moving this tick: the movement delta just applied was not idle.
        /// </summary>
        private static bool IsMoving(Entity<Sim> entity)
        {
            MovementDelta movementDelta = entity.GetComponent<MovementDelta>();
            return movementDelta != null && !movementDelta.WasIdle;
        }

        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            // The grid bounds and height layer are taken from the map, so later map changes are
            // not seen by this processor.
            mGridRect = service.GridRect;
            mHeightGridLayer = service.GetLayer<HeightGridLayer>();
        }

        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mHeightGridLayer = null;
        }
    }
}
