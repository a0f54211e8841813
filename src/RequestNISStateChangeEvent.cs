/*
 * Carries a pooled synchronous request to preload, start or interrupt a named NIS for a group of
 * commanders, which NISProcessor dispatches to its loader and playback bookkeeping.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    internal sealed class RequestNISStateChangeEvent : SynchronousEvent<RequestNISStateChangeEvent>
    {
        /// <summary>
        /// Start and Interrupt match playing containers by name and commanders, while Preload only
        /// reaches the loader.
        /// </summary>
        public enum NISStateRequest
        {
            Preload,
            Start,
            Interrupt
        }

        private List<Entity<Sim>> mCommanders;
        private string mNisName;
        private NISStateRequest mState;
        public List<Entity<Sim>> Commanders
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCommanders; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCommanders = value; }
        }
        public string NISName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mNisName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mNisName = value; }
        }

        public NISStateRequest Request
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mState; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mState = value; }
        }
        /// <summary>
        /// Clears fields on release; Request reverts to Preload, the first enum value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Commanders = null;
            NISName = default;
            Request = default;
        }
        /// <summary>
        /// Copies the commanders into a new list, so the event keeps its own snapshot of the group;
        /// the name is resolved later through the NIS loader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestNISStateChangeEvent GetEvent(IEnumerable<Entity<Sim>> commanders, string nisName, NISStateRequest request)
        {
            RequestNISStateChangeEvent ev = GetEvent();

            ev.mCommanders = new List<Entity<Sim>>(commanders);
            ev.mNisName = nisName;
            ev.mState = request;

            return ev;
        }
    }
}
