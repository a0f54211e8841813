/*
 * A pooled external event naming the entity a targets component was attached to. GetEvent takes an
 * instance from the pool and sets the entity, Clone copies it onto a fresh instance, and release
 * clears it so a pooled instance holds no entity.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
    public sealed class TargetsComponentAttachedEvent : ExternalEvent<TargetsComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetsComponentAttachedEvent.GetEvent(Entity<Sim>) instead.")]
        public static TargetsComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity)
        {
            TargetsComponentAttachedEvent targetsComponentAttachedEvent = Reserve();
            // Reserve may return a previously used instance, so the entity is always assigned
            // here.
            targetsComponentAttachedEvent.AttachedToEntity = attachedToEntity;

            return targetsComponentAttachedEvent;
        }

        public Entity<Sim> AttachedToEntity
        {
            get;
            private set;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetsComponentAttachedEvent.GetEvent(Entity<Sim>) instead.")]
        public override TargetsComponentAttachedEvent Clone()
        {
            TargetsComponentAttachedEvent targetsComponentAttachedEvent = Clone<TargetsComponentAttachedEvent>();
            // The entity is the event's only payload, so copying it completes the clone.
            targetsComponentAttachedEvent.AttachedToEntity = AttachedToEntity;

            return targetsComponentAttachedEvent;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. This event cannot be copied or duplicated.", true)]
        protected override void OnEventReleased()
        {
            // Cleared on release so the pooled instance holds no reference until GetEvent sets a
            // new one.
            AttachedToEntity = null;
        }
    }
}
