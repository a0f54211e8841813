using Carbon.Attributes;
using Carbon.Core.Entities;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Designed for combat units that are attack moving and 
    /// awaiting orders to attack other things.
    /// </summary>
    public sealed class TargetClosestWithinWeaponRangeTargetingState : TargetClosestWithinWeaponRangeTargetingStateBase<TargetClosestWithinWeaponRangeTargetingState>
    {
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        protected override TargetCandidates OnEnter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // Returns MoveTarget rather than CurrentTarget, unlike the hold-position state, so
            // entry yields the target to move toward.
            base.OnEnter(entity, payload);
            return MoveTarget;
        }
    }
}
