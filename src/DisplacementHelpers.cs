/*
 * Starts and stops pushes by attaching and detaching DisplacementComponent, and turns displacement
 * trigger events into queued actions. Start replaces any current push, Stop detaches and then
 * fires OnDisplacementEnd, and TriggerEventResponse enqueues the action of every trigger whose
 * event ID matches.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;

    public static class DisplacementHelpers
    {
        #region displacement_creation
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartDisplacementForEntity
        (
            Entity<Sim> entity,
            Real maxDuration,
            Vector2 displacementPerTick,
            Entity<Sim> commanderEntity,
            EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers,
            IEventBroadcaster broadcaster
        )
        {
            var oldComponent = entity.GetComponent<DisplacementComponent>();

            if(null != oldComponent)
            {
                // An existing push is replaced, never stacked. This version has no status action,
                // force or collidability events, so replacing is detaching.
                broadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, PositionComponent.GetPosition3(entity)));

                // Replacing a push fires no OnDisplacementEnd; only StopDisplacementForEntity
                // fires it.
                entity.DetachComponent<DisplacementComponent>();
            }

            // The status action state passed from here is always null.
            var displacement = DisplacementComponent.Reserve(displacementPerTick, maxDuration, eventTriggers, null);
            // Reserve does not set Creator, so it is filled here before the component is attached.
            displacement.Creator = commanderEntity;

            entity.AttachComponent(displacement);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopDisplacementForEntity
        (
            Entity<Sim> entity,
            DisplacementComponent displacement,
            Entity<Sim> commanderEntity,
            IEventBroadcaster broadcaster
        )
        {
            // The triggers are read before detaching: the released component clears them.
            var eventTriggers = displacement.EventTriggers;

            // Detached first, so the broadcast and the trigger below see an entity with no push.
            entity.DetachComponent<DisplacementComponent>();

            // Broadcast after detaching, reporting the position where the push left the entity.
            broadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, PositionComponent.GetPosition3(entity)));

            // Every stop reports OnDisplacementEnd, whether the time ran out or the entity retired.
            TriggerEventResponse
            (
                eventTriggers,
                DisplacementTriggerEventID.OnDisplacementEnd,
                entity,
                commanderEntity,
                entity,
                Target<Sim>.None,
                broadcaster
            );
        }
        #endregion // displacement_creation

        #region displacement_response
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TriggerEventResponse(
            EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers,
            DisplacementTriggerEventID eventID,
            Entity<Sim> executingEntity,
            Entity<Sim> executingCommander,
            Entity<Sim> principal,
            Target<Sim> accessory,
            IEventBroadcaster broadcaster)
        {
            // A push with no triggers fires nothing.
            if(null == eventTriggers)
            {
                return;
            }

            // Every matching trigger enqueues its action, in collection order, so several triggers
            // for one event ID all fire.
            foreach(var eventTrigger in eventTriggers)
            {
                // A null trigger, or a reference that does not resolve, yields null here and is
                // skipped below.
                var actionProvider = eventTrigger?.TriggeredAction?.Resolved;

                if(null == actionProvider || actionProvider.Action == null || eventID != eventTrigger.EventID)
                {
                    continue;
                }

                // The action runs on executingEntity for executingCommander, with principal and
                // accessory passed along and no completion event type.
                broadcaster.BroadcastEvent(EnqueueActionEvent.GetEvent(actionProvider.Action, executingEntity, executingCommander, principal, ActionCollectionCompletionEventType.None, accessory));
            }
        }
        #endregion // displacement_response
    }
}
