/*
 * A pooled external event reporting an entity's tier level and whether it is upgrading. GetEvent
 * sets all three values on a reserved instance, Clone copies them onto a new one, and release
 * clears only the entity reference, leaving the level and flag until the next GetEvent overwrites
 * them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
    public sealed class TierTechUpdatedEvent : ExternalEvent<TierTechUpdatedEvent>
    {
        [Invasive]
        [Obsolete("This method should only be called internally. Use Entities.Events.TierTechUpdatedEvent.GetEvent(Entity, int, bool) instead.")]
        public static TierTechUpdatedEvent GetEvent(Entity<Sim> entity,
                                                    int tierLevel,
                                                    bool isUpgrading)
        {
            // Every property is assigned because a reserved instance may still carry values from
            // its last use.
            TierTechUpdatedEvent tierTechUpdatedEvent = Reserve();
            tierTechUpdatedEvent.Entity = entity;
            tierTechUpdatedEvent.TierLevel = tierLevel;
            tierTechUpdatedEvent.IsUpgrading = isUpgrading;
            return tierTechUpdatedEvent;
        }

        public Entity<Sim> Entity
        {
            get;
            private set;
        }

        public int TierLevel
        {
            get;
            private set;
        }

        public bool IsUpgrading
        {
            get;
            private set;
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public override TierTechUpdatedEvent Clone()
        {
            // The clone receives the same three values that GetEvent sets, so it reports the same
            // update.
            TierTechUpdatedEvent tierTechUpdatedEvent = Clone<TierTechUpdatedEvent>();
            tierTechUpdatedEvent.Entity = Entity;
            tierTechUpdatedEvent.TierLevel = TierLevel;
            tierTechUpdatedEvent.IsUpgrading = IsUpgrading;

            return tierTechUpdatedEvent;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. This event cannot be copied or duplicated.", true)]
        protected override void OnEventReleased()
        {
            // Only the entity reference is dropped; TierLevel and IsUpgrading keep their last
            // values while the instance sits in the pool.
            Entity = null;
        }
    }
}
