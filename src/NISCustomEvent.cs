/*
 * Carries a pooled synchronous notification that names a custom NIS event and the commanders it
 * concerns.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    internal sealed class NISCustomEvent : SynchronousEvent<NISCustomEvent>
    {
        private List<Entity<Sim>> mCommanders;
        private string mCustomEventName;

        public List<Entity<Sim>> Commanders
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCommanders; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCommanders = value; }
        }

        public string CustomEventName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCustomEventName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCustomEventName = value; }
        }

        /// <summary>
        /// Fills an instance obtained from the base class's GetEvent(). The commanders list is
        /// stored by reference, not copied, so later changes by the caller show through the event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NISCustomEvent GetEvent(List<Entity<Sim>> commanders, string customEventName)
        {
            NISCustomEvent ev = GetEvent();

            ev.mCommanders = commanders;
            ev.mCustomEventName = customEventName;

            return ev;
        }

        /// <summary>
        /// Drops both references on release, so a released instance holds neither the list nor the
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Commanders = null;
            CustomEventName = default;
        }
    }
}
