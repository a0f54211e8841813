/*
 * Describes an external, shareable event reporting that an NIS has moved to Playing, Interrupted
 * or Completed for a list of commanders. NISProcessor matches it by name and commanders to a
 * playing container.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fired when an NIS state has changed.
    /// </summary>
    [ShareableSimulationState(eSmartProcessor.Continue, eFrameHashed.False, ePropertyHashed.True)]
    public sealed class NISStateChangedEvent : ExternalEvent<NISStateChangedEvent>
    {
        public enum NISState
        {
            Playing,
            Interrupted,
            Completed
        }

        private List<Entity<Sim>> mCommanders;
        private string mNISName;
        private NISState mState;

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
            get { return mNISName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mNISName = value; }
        }

        public NISState NewState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mState; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mState = value; }
        }

        /// <summary>
        /// Going through GetEvent gives the clone its own list holding the same commanders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override NISStateChangedEvent Clone()
        {
            return GetEvent(this.Commanders, NISName, NewState);
        }

        /// <summary>
        /// Resets every field on release; NewState falls back to Playing, the enum's first value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Commanders = null;
            NISName = default;
            NewState = default;
        }

        /// <summary>
        /// Copies the commanders into a new list, so later changes to the caller's collection do
        /// not affect the event. A null argument makes the List constructor throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NISStateChangedEvent GetEvent(IEnumerable<Entity<Sim>> commanders, string nisName, NISState newState)
        {
            NISStateChangedEvent ev = GetEvent();

            ev.Commanders = new List<Entity<Sim>>(commanders);
            ev.NISName = nisName;
            ev.NewState = newState;

            return ev;
        }
    }
}
