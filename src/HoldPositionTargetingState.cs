using Carbon.Attributes;
using Carbon.Core.Entities;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Designed for AI units that have <c>TargetingMode.StandGround</c>
    /// and are not ATTACK MOVING.
    /// </summary>
    public sealed class HoldPositionTargetingState : TargetClosestWithinWeaponRangeTargetingStateBase<HoldPositionTargetingState>
    {
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        protected override TargetCandidates OnEnter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // The base setup runs first so CurrentTarget reflects this entry before it is
            // returned.
            base.OnEnter(entity, payload);
            return CurrentTarget;
        }
    }
}
