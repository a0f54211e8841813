/*
 * Switches an entity between collision detection modes by counting requests on its
 * RemoveContinuousCollisionComponent. Each Set call adds one to the count, creating the component
 * if it is missing, and each Remove call takes one away. The component is recycled only when the
 * count reaches zero, which happens only when every Set has been matched by a Remove.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public static class RTSCollisionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDiscreteCollisionDetection(Entity<Sim> collidingEntity)
        {
            RemoveContinuousCollisionComponent removeContinuousCollisionComponent = collidingEntity.GetComponent<RemoveContinuousCollisionComponent>();
            // If the component is missing or its count is already zero, the call does nothing, so
            // an extra Remove cannot push the count below zero.
            if (removeContinuousCollisionComponent != null && removeContinuousCollisionComponent.RefCount > 0)
            {
                if (--removeContinuousCollisionComponent.RefCount == 0)
                {
                    removeContinuousCollisionComponent.Recycle();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveContinuousCollisionDetection(Entity<Sim> collidingEntity, IEventBroadcaster eventBroadcaster)
        {
            bool collisionDisabled = false;
            RemoveContinuousCollisionComponent removeContinuousCollisionComponent = collidingEntity.GetComponent<RemoveContinuousCollisionComponent>();
            if (removeContinuousCollisionComponent != null && removeContinuousCollisionComponent.RefCount > 0)
            {
                if (--removeContinuousCollisionComponent.RefCount == 0)
                {
                    removeContinuousCollisionComponent.Recycle();
                    collisionDisabled = true;
                }
            }

            // Only the Remove that brings the count to zero broadcasts the event. Earlier calls
            // just lower the count.
            if (collisionDisabled)
            {
                RemoveContinuousCollisionEvent removeEvent = RemoveContinuousCollisionEvent.GetEvent(collidingEntity);
                eventBroadcaster.BroadcastEvent(removeEvent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetDiscreteCollisionDetection(Entity<Sim> collidingEntity)
        {
            RemoveContinuousCollisionComponent removeContinuousCollisionComponent = collidingEntity.GetOrCreateComponent<RemoveContinuousCollisionComponent>();
            removeContinuousCollisionComponent.RefCount++;

            // The else branch runs only for the first request on an entity that has no
            // DiscreteDetectionComponent. For example, a count of 1 with the component already
            // present resets its scan time, while a count of 2 or more changes nothing else.
            if (removeContinuousCollisionComponent.RefCount != 1 || collidingEntity.HasComponent<DiscreteDetectionComponent>())
            {
                // Discrete collision already enabled
                if (removeContinuousCollisionComponent.RefCount == 1)
                {
                    // Ensure that anything that might have removed the collision detection component resets its sim time
                    DiscreteDetectionComponent discreteDetectionComponent = collidingEntity.GetComponent<DiscreteDetectionComponent>();
                    // The component exists at this point, because reaching this branch with a
                    // count of 1 means the entity already has one.
                    discreteDetectionComponent.ScanTime = Sim.EffectiveTime;
                }
            }
            else
            {
                // Enable discrete collision
                DiscreteDetectionComponent discreteDetectionComponent = collidingEntity.AddNewComponent<DiscreteDetectionComponent>();
                // The scan time starts at the current simulation time.
                discreteDetectionComponent.ScanTime = Sim.EffectiveTime;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetContinuousCollisionDetection(Entity<Sim> collidingEntity)
        {
            // Continuous requests only raise the count. No detection component is added or
            // changed.
            RemoveContinuousCollisionComponent removeContinuousCollisionComponent = collidingEntity.GetOrCreateComponent<RemoveContinuousCollisionComponent>();
            removeContinuousCollisionComponent.RefCount++;
        }
    }
}
