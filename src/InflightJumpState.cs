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
            var wallTag = payload.GameAttributes.WallTag?.Resolved;

            const string debugMessage = "InflightJumpState - OnTickState - ({0})";

            // The apex fires once per jump: HasReachedApex gates it, and a vertical velocity that
            // no longer rises is taken as the turning point.
            if (entity.Components.Get<MovementStateComponent>().Velocity.Y <= Real.Zero
                && !payload.JumpComponent.HasReachedApex)
            {
                FixedDebug.Log<Sim>(entity, string.Format(debugMessage, "Apex reached"));
                payload.EventBroadcaster.Broadcast(JumpApexReachedEvent.GetEvent(entity));
                // Set after broadcasting so later ticks of this jump skip the apex branch.
                payload.JumpComponent.HasReachedApex = true;
            }

            // A map collision flagged earlier by the processor, or overlap with a wall-tagged
            // entity, ends the flight and hands over to the recovery state.
            if (payload.JumpComponent.HasCollidedWithMap || HasEntityCollidedWithWallEntity(entity, wallTag))
            {
                FixedDebug.Log<Sim>(entity, string.Format(debugMessage, "Landed"));
                payload.EventBroadcaster.Broadcast(JumpLandedEvent.GetEvent(entity));
                var recoveryState = PooledJumpStateBase.Get<RecoveryJumpState>(entity, payload);
                recoveryState.Setup(payload.JumpComponent.JumpActionProvider.RecoveryTime);
                return recoveryState;
            }
            else
            {
                // With no collision the jump keeps running; the processor loop decides whether
                // more states run this tick.
                return this;
            }
        }

        /// <summary>
        /// Uses the entity's collision messages to determine whether a wall entity is in collision with a target entity.
        /// </summary>
        /// <param name="entity">The entity you are trying to determine whether a physical wall entity is in collision with.</param>
        /// <param name="wallTag">The tag that marks wall entities.</param>
        /// <returns>True or false depending on whether a physical wall entity is in collision with the given entity.</returns>
        private bool HasEntityCollidedWithWallEntity(Entity<Sim> entity, Tag wallTag)
        {
            var collisionMessages = entity.Components.Get<RTSCollisionMessageComponent>();
            // Without a wall tag nothing counts as a wall; without collision messages the entity
            // collides with nothing.
            if (wallTag != null && collisionMessages != null)
            {
                foreach (RTSCollisionData collision in collisionMessages.Collisions)
                {
                    Entity<Sim> collisionEntity = collision.Entity;
                    if (DisplacementCollisionProcessor.EntityIsWall(collisionEntity, wallTag))
                    {
                        // The first wall-tagged overlap is enough.
                        return true;
                    }
                }
            }
            // Reached when the area is free or no overlapping entity carries the wall tag.
            return false;
        }
    }
}
