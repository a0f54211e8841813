/*
 * A pooled external event carrying a collection of weapon trigger entries. Each entry is an
 * immutable record of one weapon: the trigger event ID, its current target, the Type of its
 * current state and that state's remaining time. GetEvent and Clone take a fresh instance from the
 * base class's pool and set the collection; releasing the event clears the reference.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    /// <summary>
    /// Event that batches weapon trigger entries into a single send.
    /// </summary>
    public sealed class GroupWeaponTriggersEvent : ExternalEvent<GroupWeaponTriggersEvent>
    {
        public Collection<WeaponTriggerEventEntry> TriggeredEvents => mTriggeredEvents;
        private Collection<WeaponTriggerEventEntry> mTriggeredEvents;
        

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override GroupWeaponTriggersEvent Clone()
        {
            GroupWeaponTriggersEvent triggeredWeaponEvent = GetEvent();
            // The clone gets the same collection reference, not a copy. The original and the clone
            // therefore see the same entries and any later change to that collection.
            triggeredWeaponEvent.mTriggeredEvents = mTriggeredEvents;

            return triggeredWeaponEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static GroupWeaponTriggersEvent GetEvent(Collection<WeaponTriggerEventEntry> triggeredEvents)
        {
            GroupWeaponTriggersEvent triggeredWeaponEvent = GetEvent();
            triggeredWeaponEvent.mTriggeredEvents = triggeredEvents;

            return triggeredWeaponEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            // Drops the reference so a pooled instance does not keep the entries alive; the
            // collection itself is not released here.
            mTriggeredEvents = null;
        }


        public struct WeaponTriggerEventEntry
        {
            public readonly Entity<Sim> WeaponEntity;
            public readonly WeaponTriggerEventID EventID;
            public readonly Target<Sim> CurrentTarget;
            public readonly System.Type CurrentState;
            public readonly Core.Numerics.Q64.Real CurrentStateTimeRemaining;

            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public WeaponTriggerEventEntry(Entity<Sim> weaponEntity, WeaponTriggerEventID eventID, Target<Sim> currentWeaponTarget, System.Type currentState, Core.Numerics.Q64.Real currentStateTimeRemaining)
            {
                WeaponEntity = weaponEntity;
                EventID = eventID;
                CurrentTarget = currentWeaponTarget;
                CurrentState = currentState;
                CurrentStateTimeRemaining = currentStateTimeRemaining;
            }
        }
    }
}
