namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Starts and stops pushes. It keeps the push component, its status action, force events, and
    /// collidability in step.
    /// </summary>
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
            Target<Sim> accessory,
            EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers,
            ActionProviderBase displacementStatusActionProvider,
            IEventBroadcaster broadcaster
        )
        {
            var principalTarget = new Target<Sim>(entity);
        
            var oldComponent = entity.GetComponent(DisplacementComponent.ComponentID) as DisplacementComponent;

            if(null != oldComponent)
            {
                // Before an existing push is replaced, its status thread is ended and its per-tick
                // force is reversed. Otherwise two pushes would stack.
                broadcaster.BroadcastEvent(TerminateActionThreadEvent.GetEvent(oldComponent.DisplacementStatusActionState.ActionThread));

                var oldEvent = PositionChangedEvent.GetEvent(entity, true);
                broadcaster.BroadcastEvent(oldEvent);

                // The negated per-tick step, flattened by the world factor, cancels the force the
                // old push applied.
                AddForceEvent.BroadcastEvent(entity, new Vector3(Constants.kWorldFlatteningFactor * -oldComponent.DisplacementPerTick, Real.Zero), broadcaster);

                entity.DetachComponent(DisplacementComponent.ComponentID);
            }

            var stateContainer = displacementStatusActionProvider.CreateState();
            var displacement = DisplacementComponent.Reserve(displacementPerTick, maxDuration, eventTriggers, stateContainer);
            displacement.Creator = commanderEntity;

            displacement.PrincipalTarget = principalTarget;
            displacement.Accessory = accessory;

            // The component is attached before the status state receives its target and starts
            // processing.
            entity.AttachComponent(displacement);

            displacement.DisplacementStatusActionState.PrincipalTarget = displacement.PrincipalTarget;

            displacementStatusActionProvider.BeginProcessing(displacement.DisplacementStatusActionState);

            // While pushed, the entity is taken out of ROE activity and collisions.
            // StopDisplacementForEntity restores both.
            EntityROENodeActivityChangedEvent.BroadcastEvent(entity, false, broadcaster);

            EntityCollidabilityChangedEvent.BroadcastEvent(entity, false, broadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopDisplacementForEntity
        (
            Entity<Sim> entity,
            DisplacementComponent displacement,
            Entity<Sim> commanderEntity,
            Target<Sim> accessory,
            ActionProviderBase displacementStatusActionProvider,
            IEventBroadcaster broadcaster
        )
        {
            var principalTarget = new Target<Sim>(entity);
        
            // Detaching first keeps the processors from ticking this entity again while it is
            // being stopped.
            entity.DetachComponent(DisplacementComponent.ComponentID);

            StopDisplacementStatusAction(displacement, displacementStatusActionProvider, broadcaster);

            var oldEvent = PositionChangedEvent.GetEvent(entity, false);
            broadcaster.BroadcastEvent(oldEvent);

            AddForceEvent.BroadcastEvent
            (
                entity,
                new Vector3(Constants.kWorldFlatteningFactor * -displacement.DisplacementPerTick, Real.Zero),
                broadcaster
            );

            EntityROENodeActivityChangedEvent.BroadcastEvent(entity, true, broadcaster);

            EntityCollidabilityChangedEvent.BroadcastEvent(entity, true, broadcaster);

            // Every stop reports EndedNaturally, whether the time ran out or the entity retired.
            TriggerEventResponse
            (
                displacement.EventTriggers,
                DisplacementTriggerEventID.EndedNaturally,
                entity,
                displacement.Creator,
                principalTarget,
                accessory,
                broadcaster
            );
        }

        /// <summary>
        /// The order is stop, broadcast termination, then release. The handle is read before
        /// ReleaseState can recycle the state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopDisplacementStatusAction(DisplacementComponent displacement, ActionProviderBase statusActionProvider, IEventBroadcaster broadcaster)
        {
            statusActionProvider.StopProcessing(displacement.DisplacementStatusActionState);
            broadcaster.BroadcastEvent(TerminateActionThreadEvent.GetEvent(displacement.DisplacementStatusActionState.ActionThread));
            statusActionProvider.ReleaseState(displacement.DisplacementStatusActionState);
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
            // Fires every trigger whose ID matches, in collection order. It fires none when
            // nothing matches.
            foreach(var eventTrigger in eventTriggers)
            {
                if(eventID != eventTrigger.TriggeringEventId)
                {
                    continue;
                }

                SimEventBroadcastHandler.BroadcastEventTrigger
                (
                    executingEntity,
                    executingCommander,
                    broadcaster,
                    eventTrigger,
                    eventID.ToString(),
                    principal,
                    accessory
                );
            }
        }
        #endregion // displacement_response
    }
}
