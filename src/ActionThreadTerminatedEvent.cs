/*
 * Synchronous event carrying the ActionThread that has terminated; senders build it through
 * GetEvent(thread), so Thread is filled before the event is sent.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Events;

    public sealed class ActionThreadTerminatedEvent : SynchronousEvent<ActionThreadTerminatedEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionThreadTerminatedEvent GetEvent
        (
            ActionThread thread
        )
        {
            // The parameterless base GetEvent supplies the instance, and this overload only fills
            // Thread on it.
            var ev = GetEvent();
            ev.Thread = thread;
            return ev;
        }

        public ActionThread Thread { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
        }
    }
}
