/*
 * Carries a request to create a named trigger volume on an owning entity. The request holds a
 * radius, a height constraint, an entity filter, callbacks for entering and exiting, and a
 * trigger-once flag. Instances come from the ReservedEvents store through GetEvent, which fills
 * every property, and go back to that store when the event is released. The setters are private,
 * so GetEvent is the only place values are set and a handler reads exactly what the sender passed.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    public sealed class AddTriggerVolumeEvent : SynchronousEvent<AddTriggerVolumeEvent>
    {
        
        public Entity<Sim> TriggerVolumeOwner
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }
        


        public string TriggerVolumeName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public Real Radius
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public HeightConstraint HeightConstraint
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public IParameterizedActionDelegate<Entity<Sim>> OnEntered
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public IParameterizedActionDelegate<Entity<Sim>> OnExited
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }

        /// <summary>
        /// Predicate over simulation entities, held next to the two action callbacks; the event
        /// only stores these delegates and invokes none of them itself.
        /// </summary>
        public IParameterizedPredicateDelegate<Entity<Sim>> Filter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public bool TriggerOnce
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AddTriggerVolumeEvent GetEvent(Entity<Sim> triggerVolumeOwner, string triggerVolumeName, Real radius, HeightConstraint heightConstraint, IParameterizedPredicateDelegate<Entity<Sim>> filter, IParameterizedActionDelegate<Entity<Sim>> onEntered, IParameterizedActionDelegate<Entity<Sim>> onExited, bool triggerOnce)
        {
            // The instance may have been used before. Every property is assigned below, so nothing
            // from an earlier use survives, including null delegates or a false flag passed by
            // this caller.
            AddTriggerVolumeEvent addTriggerEvent = ReservedEvents.Obtain();
            addTriggerEvent.TriggerVolumeOwner = triggerVolumeOwner;
            addTriggerEvent.TriggerVolumeName = triggerVolumeName;
            addTriggerEvent.Radius = radius;
            addTriggerEvent.HeightConstraint = heightConstraint;
            addTriggerEvent.OnEntered = onEntered;
            addTriggerEvent.OnExited = onExited;
            addTriggerEvent.Filter = filter;
            addTriggerEvent.TriggerOnce = triggerOnce;

            return addTriggerEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            // Hands this instance back to ReservedEvents; the properties keep their values until
            // the next GetEvent overwrites them.
            ReservedEvents.Ignore(this);
        }
    }
}
