/*
 * Describes an external, shareable event asking for a named NIS to be preloaded for a list of
 * commanders. Instances are filled by GetEvent and cleared on release.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fired when an NIS is requested to get preloaded.
    /// </summary>
    [ShareableSimulationState(eSmartProcessor.Continue, eFrameHashed.False, ePropertyHashed.True)]
    public sealed class StartNISPreloadEvent : ExternalEvent<StartNISPreloadEvent>
    {
        private List<Entity<Sim>> mCommanders;
        private string mNISName;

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

        /// <summary>
        /// Going through GetEvent gives the clone its own list of the same commanders and the same
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StartNISPreloadEvent Clone()
        {
            return GetEvent(this.Commanders, this.NISName);
        }

        /// <summary>
        /// Clearing both fields on release leaves a returned event holding no list or name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Commanders = null;
            NISName = default;
        }

        /// <summary>
        /// Copies the commanders into a new list, so the event keeps the group as it was at
        /// creation; a null argument makes the List constructor throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StartNISPreloadEvent GetEvent(IEnumerable<Entity<Sim>> commanders, string nisName)
        {
            StartNISPreloadEvent ev = GetEvent();

            ev.Commanders = new List<Entity<Sim>>(commanders);
            ev.NISName = nisName;

            return ev;
        }
    }
}
