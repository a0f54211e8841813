/*
 * An external event, drawn from a pool through Reserve, that reports a targeting entity's newly
 * chosen attack target, whether that target is in weapon range, and its move target. GetEvent
 * fills all four values, Clone copies them onto a fresh instance, and release clears only the
 * entity reference.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
    public sealed class TargetNominationChangedEvent : ExternalEvent<TargetNominationChangedEvent>
    {
        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetNominationChangedEvent.GetEvent(Entity<Sim>, Target<Sim>, bool, Target<Sim>) instead.")]
        public static TargetNominationChangedEvent GetEvent(Entity<Sim> targetingEntity, Target<Sim> newAttackTarget, bool newAttackTargetInRange, Target<Sim> newMoveTarget)
        {
            // Reserve may hand back a used instance, so every property is assigned here rather
            // than left to defaults.
            TargetNominationChangedEvent targetNominationChangedEvent = Reserve();
            targetNominationChangedEvent.TargetingEntity = targetingEntity;
            targetNominationChangedEvent.NewAttackTarget = newAttackTarget;
            targetNominationChangedEvent.NewAttackTargetInRange = newAttackTargetInRange;
            targetNominationChangedEvent.NewMoveTarget = newMoveTarget;
            
            return targetNominationChangedEvent;
        }

        /// <summary>
        /// Entity that is targeting.
        /// </summary>
        public Entity<Sim> TargetingEntity
        {
            get;
            private set;
        }

        /// <summary>
        /// The newly selected target for attacking.
        /// </summary>
        public Target<Sim> NewAttackTarget
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if the new attack target is in weapon range.
        /// </summary>
        public bool NewAttackTargetInRange
        {
            get;
            private set;
        }

        /// <summary>
        /// The newly selected target for which to move to.
        /// </summary>
        public Target<Sim> NewMoveTarget
        {
            get;
            private set;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Carbon.Entities.Events.TargetNominationChangedEvent.GetEvent(Entity<Sim>, Target<Sim>, bool, Target<Sim>) instead.")]
        public override TargetNominationChangedEvent Clone()
        {
            // Clone<T> supplies the new instance, and the four values are copied onto it one by
            // one so the copy reports the same nomination.
            TargetNominationChangedEvent targetNominationChangedEvent = Clone<TargetNominationChangedEvent>();
            targetNominationChangedEvent.TargetingEntity = TargetingEntity;
            targetNominationChangedEvent.NewAttackTarget = NewAttackTarget;
            targetNominationChangedEvent.NewAttackTargetInRange = NewAttackTargetInRange;
            targetNominationChangedEvent.NewMoveTarget = NewMoveTarget;
            
            return targetNominationChangedEvent;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. This event cannot be copied or duplicated.", true)]
        protected override void OnEventReleased()
        {
            // Only the entity reference is cleared; the targets and the range flag keep their old
            // values until the next GetEvent overwrites them.
            TargetingEntity = null;
        }
    }
}
