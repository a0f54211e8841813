using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Generic event used to signal any TargetingState that it should find new targets.
    /// </summary>
    public sealed class TargetNominationRequestEvent : SynchronousEvent<TargetNominationRequestEvent>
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
        /// Collection to populate of eligible entities to target.
        /// </summary>
        /// <remarks>
        /// Populating this collection is optional.
        /// </remarks>
        public TargetCandidates CandidatesToNominate
        {
            get;
            private set;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetNominationRequestEvent.GetEvent(Entity<Sim>, TargetCandidates) instead.")]
        public static TargetNominationRequestEvent GetEvent(Entity<Sim> targetingEntity, TargetCandidates candidatesToNominate)
        {
            // The instance comes from the event pool, so every settable property is overwritten
            // here to avoid carrying values from a previous use.
            TargetNominationRequestEvent targetNominationRequestEvent = Reserve();
            targetNominationRequestEvent.TargetingEntity = targetingEntity;
            targetNominationRequestEvent.CandidatesToNominate = candidatesToNominate;

            // Candidates are optional; handlers that nominate nothing leave the collection as
            // passed.
            return targetNominationRequestEvent;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. This event cannot be copied or duplicated.", true)]
        protected override void OnEventReleased()
        {
            // Only TargetingEntity is nulled on release; CandidatesToNominate keeps its reference
            // until the next GetEvent overwrites it.
            TargetingEntity = null;
        }
    }
}
