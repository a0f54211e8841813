/*
 * Synchronously asks that one sim entity's targeting state machine be removed; the event carries
 * only that entity. GetEvent sets the entity on an instance from RetrievalFunction.
 * OnEventReleased puts it back to Entity<Sim>.Invalid, so a released event holds Invalid rather
 * than the last entity it named.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TargetingStateMachineRemovalRequestEvent : SynchronousEvent<TargetingStateMachineRemovalRequestEvent>
    {
        public Entity<Sim> TargetingEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateMachineRemovalRequestEvent GetEvent(Entity<Sim> targetingEntity)
        {
            TargetingStateMachineRemovalRequestEvent ev = RetrievalFunction();
            ev.TargetingEntity = targetingEntity;

            return ev;
        }

        #region AbstractEvent
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            TargetingEntity = Entity<Sim>.Invalid;
        }
        #endregion
    }
}
