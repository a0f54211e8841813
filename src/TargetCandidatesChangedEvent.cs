using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Generic event used to notify systems some entity (1) has changed its target candidates <c>Collection</c>.
    /// </summary>
    public sealed class TargetCandidatesChangedEvent : SynchronousEvent<TargetCandidatesChangedEvent>
    {
        /// <summary>
        /// Entity that is targeting.
        /// </summary>
        public Entity<Sim> TargetingEntity
        {
            get;
            private set;
        }

        /// <summary>
        /// List of valid target entities.
        /// </summary>
        /// <remarks>
        /// This collection belongs to the TargetComponent of the entity.
        /// It should not be altered by the owner of this event, so don't change it!
        /// </remarks>
        public TargetCandidates NewTargetCandidates
        {
            get;
            private set;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetCandidatesChangedEvent.GetEvent(Entity<Sim>, TargetCandidates) instead.")]
        public static TargetCandidatesChangedEvent GetEvent(Entity<Sim> targetingEntity, TargetCandidates newTargetCandidates)
        {
            // NewTargetCandidates is the targeting component's own collection, not a copy, so
            // handlers see later changes to it.
            TargetCandidatesChangedEvent targetCandidatesChangedEvent = Reserve();
            targetCandidatesChangedEvent.TargetingEntity = targetingEntity;
            targetCandidatesChangedEvent.NewTargetCandidates = newTargetCandidates;
            
            return targetCandidatesChangedEvent;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. This event cannot be copied or duplicated.", true)]
        protected override void OnEventReleased()
        {
            // NewTargetCandidates is left set after release; only the entity reference is cleared.
            TargetingEntity = null;
        }
    }
}
