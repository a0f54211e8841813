/*
 * Carries a pooled synchronous request to finish NIS playback for one commander, flagged as
 * skipped or not. NISProcessor records that commander as skipping or completed.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    internal sealed class RequestCompleteNISPlaybackEvent : SynchronousEvent<RequestCompleteNISPlaybackEvent>
    {
        private Entity<Sim> mCommander;
        private bool mSkipped;
        public Entity<Sim> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCommander = value; }
        }
        public bool NISSkipped
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSkipped; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mSkipped = value; }
        }
        /// <summary>
        /// Fills an instance from the base class's GetEvent(). The flag decides which of the
        /// playing container's two sets the commander joins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestCompleteNISPlaybackEvent GetEvent(Entity<Sim> commander, bool NISSkipped)
        {
            RequestCompleteNISPlaybackEvent ev = GetEvent();

            ev.mCommander = commander;
            ev.mSkipped = NISSkipped;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Commander = null;
            NISSkipped = default;
        }
    }
}
