/*
 * A targeting state that never yields a target: entering, ticking and leaving each return
 * TargetCandidates.None, so an entity in this state has no attack or move target.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;

namespace Carbon.Simulation
{
    public sealed class NoTargetsTargetingState : SingletonTargetingStateBase<NoTargetsTargetingState>
    {
        #region State Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // Only entry and exit are logged; Tick stays silent because the processor calls it on
            // every pass while this state is current.
            LogChannel.Logger.Info("Entering {0}", nameof(NoTargetsTargetingState));
            return TargetCandidates.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            LogChannel.Logger.Info("Exiting {0}", nameof(NoTargetsTargetingState));
            return TargetCandidates.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            return TargetCandidates.None;
        }

        #endregion
    }
}
