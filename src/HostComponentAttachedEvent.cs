/*
 * Reports that a host component was attached to a Sim entity, naming the entity and the Suid of
 * its host attributes. It carries a Suid rather than the attributes object. The static constructor
 * registers global listening once per type, Clone and GetEvent each build an instance holding the
 * same two values, and OnEventReleased resets both to their defaults.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class HostComponentAttachedEvent : ExternalEvent<HostComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static HostComponentAttachedEvent()
        {
            RegisterGlobalListening();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override HostComponentAttachedEvent Clone()
        {
            // Both values are copied field by field into a second event, so the clone stays intact
            // after this event is released.
            var evt = NewEvent();
            evt.AttachedToEntity = AttachedToEntity;
            evt.HostAttributesSuid = HostAttributesSuid;
            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HostComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity, Suid hostAttributesSuid)
        {
            var evt = NewEvent();
            evt.AttachedToEntity = attachedToEntity;
            evt.HostAttributesSuid = hostAttributesSuid;
            return evt;
        }

        public Entity<Sim> AttachedToEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Suid HostAttributesSuid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AttachedToEntity = default(Entity<Sim>);
            HostAttributesSuid = default(Suid);
        }
    }
}
