using Carbon.Attributes;
using Carbon.Core.Entities;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// This is effectively a dummy targeting state. It receives events that
    /// would otherwise unexpectedly crash or shut down a full-blown targeting system.
    /// 
    /// Use cases include:
    /// - AI units fail to populate the initial targeting state and still need to receive events.
    /// - Instances where <c>AttackMode.None</c> is set.
    /// - Player units.
    /// </summary>
    public sealed class UninitializedTargetingState : SingletonTargetingStateBase<UninitializedTargetingState>
    {
        /// <summary>
        /// Enter, Exit and Tick all hand back the payload's collection unchanged, so this state
        /// never alters candidates.
        /// </summary>
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            return payload.TargetingSM.Candidates;
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            return payload.TargetingSM.Candidates;
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // A no-op tick keeps units without a working targeting setup receiving events without
            // any search.
            return payload.TargetingSM.Candidates;
        }
    }
}
