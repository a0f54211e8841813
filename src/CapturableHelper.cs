/*
 * Static helpers that change a capturable component and then broadcast the matching event. A
 * progress update reports both the old and the new progress, while a commander change reports only
 * the new commander.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Q64 = Carbon.Core.Numerics.Q64;

    public sealed class CapturableHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateProgress
        (
            Entity<Sim> capturableEntity,
            CapturableComponent capturableComponent,
            Q64.Real newProgress,
            IEventBroadcaster eventBroadcaster
        )
        {
            // Read before the write below so the event can carry the value being replaced; for
            // example, going from 0.25 to 0.5 broadcasts old 0.25 and new 0.5.
            var oldProgress = capturableComponent.Progress;
            capturableComponent.Progress = newProgress;
            eventBroadcaster.BroadcastEvent
            (
                CapturableProgressUpdatedEvent
                    .GetEvent
                    (
                        capturableEntity,
                        oldProgress,
                        newProgress
                    )
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeAuthoritativeCommander
        (
            Entity<Sim> capturableEntity,
            CapturableComponent capturableComponent,
            Entity<Sim> newAuthoritativeCommander,
            IEventBroadcaster eventBroadcaster
        )
        {
            // The event is broadcast even when the commander is the same as before, and the
            // previous commander is not reported.
            capturableComponent.AuthoritativeCommander = newAuthoritativeCommander;

            eventBroadcaster.BroadcastEvent
            (
                CapturableAuthoritativeCommanderChangedEvent
                    .GetEvent
                    (
                        capturableEntity,
                        newAuthoritativeCommander
                    )
            );
        }
    }
}
