/*
 * Synchronous event that names an action thread to terminate by its ThreadHandle; GetEvent takes
 * an instance from the parameterless base GetEvent and sets the handle on it.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Events;

    public sealed class TerminateActionThreadEvent : SynchronousEvent<TerminateActionThreadEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TerminateActionThreadEvent GetEvent
        (
            ActionThread.ThreadHandle handle
        )
        {
            var ev = GetEvent();
            ev.ThreadHandle = handle;
            return ev;
        }

        /// <summary>
        /// The private setter leaves GetEvent as the only place the handle is written.
        /// </summary>
        public ActionThread.ThreadHandle ThreadHandle { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
        }
    }
}
