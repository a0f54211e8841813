/*
 * Asks for the trigger volume with the given name to be removed from its owning entity, using the
 * same owner and name fields that AddTriggerVolumeEvent carries. Instances come from
 * ReservedEvents through GetEvent and go back to it on release. Their values stay in place until
 * the next GetEvent overwrites them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Controllers.Simulation;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    public sealed class RemoveTriggerVolumeEvent : SynchronousEvent<RemoveTriggerVolumeEvent>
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


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RemoveTriggerVolumeEvent GetEvent(Entity<Sim> triggerVolumeOwner, string triggerVolumeName)
        {
            RemoveTriggerVolumeEvent removeTriggerEvent = ReservedEvents.Obtain();
            removeTriggerEvent.TriggerVolumeOwner = triggerVolumeOwner;
            removeTriggerEvent.TriggerVolumeName = triggerVolumeName;

            return removeTriggerEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            ReservedEvents.Ignore(this);
        }
    }
}
