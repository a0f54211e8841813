using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <see cref="JumpStateBase"/>
    public sealed class InflightJumpState : SingletonJumpStateBase<InflightJumpState>
    {
        /// <see cref="JumpStateBase.OnTickState(Entity{Sim}, JumpStatePayload)"/>
        protected override JumpStateBase OnTickState(Entity<Sim> entity, JumpStatePayload payload)
        {
            var wallTag = payload.GameAttributes.TagsAsset.WallTag;

            const string debugMessage = "InflightJumpState - OnTickState - ({0})";

            // The apex fires once per jump: HasReachedApex gates it, and vertical velocity at or
            // above GravityMin is taken as the turning point.
            if (ComparisonHelper.IsLessThanOrEqual(FixedDefinitions.GravityMin, entity.Components.Get<TacticalMovementComponent>().Velocity.y)
                && !payload.JumpComponent.HasReachedApex)
            {
                FixedDebug.Log<Sim>(entity, string.Format(debugMessage, "Apex reached"));
                payload.EventBroadcaster.Broadcast(JumpApexReachedEvent.GetEvent(entity));
                // Set after broadcasting so later ticks of this jump skip the apex branch.
                payload.JumpComponent.HasReachedApex = true;

                // Marks the entity for replication so the apex flag change is sent on.
                ReplicationHelper.Mark(entity, "Jump");
            }

            // A map collision flagged earlier by the processor, or overlap with a wall-tagged
            // entity, ends the flight and hands over to the return state.
            if (payload.JumpComponent.HasCollidedWithMap || HasEntityCollidedWithWallEntity(entity, wallTag))
            {
                FixedDebug.Log<Sim>(entity, string.Format(debugMessage, "Landed"));
                payload.EventBroadcaster.Broadcast(JumpLandedEvent.GetEvent(entity));
                return Get<ReturnJumpState>();
            }
            else
            {
                // With no collision the jump keeps running; the processor loop decides whether
                // more states run this tick.
                return Get<RunningJumpState>();
            }
        }

        /// <summary>
        /// Uses a physics query to determine whether a physical wall entity is in collision with a target entity.
        /// </summary>
        /// <param name="entity">The entity you are trying to determine whether a physical wall entity is in collision with.</param>
        /// <param name="wallTag">The tag that marks wall entities.</param>
        /// <returns>True or false depending on whether a physical wall entity is in collision with the given entity.</returns>
        private bool HasEntityCollidedWithWallEntity(Entity<Sim> entity, Tag wallTag)
        {
            var targetComponent = entity.Components.Get<Simulation.Data.TargetComponent>();
            var entityMapLocation = entity.Components.Get<MapLocationComponent>();
            // The extent is measured from the target-extended bounds back to the entity's map
            // location and may come out negative, hence the Abs below.
            var entityCircumference = SimulationServices.ComponentServices.Mapping.GetVectorDistanceFromMapLocation(entity.Components.Get<PhysicsBodyComponent>().GetBoundsExtendedBy(targetComponent.Value, CarbonPhysTickStreams.Minimum, FixedPhysicsDefinitions.MinimumBoundsSpacing), entityMapLocation);
            var absoluteCircumference = Real.Abs(entityCircumference);
            // The pooled bounds are returned when the using block ends, so they must not be kept
            // past it.
            using (var pooledBounds = entity.Service<MapSensor>().GetBounds(absoluteCircumference, CarbonPhysTickStreams.Minimum, FixedPhysicsDefinitions.MinimumBoundsSpacing))
            {
                var bounds = pooledBounds.Value;
                // Dynamic entities are included in the query, since wall entities may be among
                // them.
                var excludeDynamicEntities = false;
                MapLocation adjustedTarget = targetComponent.Value;
                // The entity list is only gathered when the area is not free, which skips the
                // allocation in the common case.
                if (!MapQuery.IsFree(entity, bounds, adjustedTarget, excludeDynamicEntities))
                {
                    using (var pooledEntityList = Pool.BorrowCollectionWithValue<Entity>(MapQuery.Entities(entity, bounds, adjustedTarget, excludeDynamicEntities)))
                    {
                        var entityList = pooledEntityList.Value;
                        foreach (Entity collisionEntity in entityList)
                        {
                            if (collisionEntity.HasTag(wallTag))
                            {
                                // The first wall-tagged overlap is enough; the pooled list is
                                // still released by the using block.
                                return true;
                            }
                        }
                    }
                }
            }
            // Reached when the area is free or no overlapping entity carries the wall tag.
            return false;
        }
    }
}
