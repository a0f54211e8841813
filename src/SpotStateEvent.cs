/*
 * Pooled external event that carries one entity, its current and previous commander spot maps and
 * a stealth flag. GetEvent stores the dictionaries it is given as they are, and release clears
 * them, so a caller that still holds those dictionaries sees them emptied. Clone gives the copy
 * dictionaries of its own.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SpotStateEvent : ExternalEvent<SpotStateEvent>
    {
        #region States
        private Entity<Sim> mEntity;
        private Dictionary<Entity<Sim>, SpotState> mCommanderSpotMap;
        private Dictionary<Entity<Sim>, SpotState> mPreviousCommanderSpotMap;
        /// <summary>
        /// Set only through GetEvent or Clone, and reset to false on release.
        /// </summary>
        private bool mInStealthMode;
        #endregion // States

        public Entity<Sim> Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mEntity; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mEntity = value; }
        }

        public Dictionary<Entity<Sim>, SpotState> CommanderSpotMap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mCommanderSpotMap; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mCommanderSpotMap = value; }
        }

        public Dictionary<Entity<Sim>, SpotState> PreviousCommanderSpotMap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mPreviousCommanderSpotMap; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mPreviousCommanderSpotMap = value; }
        }

        public bool InStealthMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mInStealthMode; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mInStealthMode = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SpotStateEvent Clone()
        {
            // The copy holds its own dictionaries, so releasing one event leaves the other's maps
            // intact.
            var e = SpotStateEvent.GetEvent(this.Entity, new Dictionary<Entity<Sim>, SpotState>(this.CommanderSpotMap), new Dictionary<Entity<Sim>, SpotState>(this.PreviousCommanderSpotMap), this.InStealthMode);
            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SpotStateEvent GetEvent(Entity<Sim> entity, Dictionary<Entity<Sim>, SpotState> spotMap, Dictionary<Entity<Sim>, SpotState> previousSpotMap, bool inStealthMode)
        {
            // Whatever instance the base returns has all four fields overwritten below, so nothing
            // from a previous use carries over.
            var e = ExternalEvent<SpotStateEvent>.GetEvent();

            e.Entity = entity;
            // The references are kept, not copied, so later changes to the caller's dictionaries
            // show up in the event.
            e.CommanderSpotMap = spotMap;
            e.PreviousCommanderSpotMap = previousSpotMap;
            e.InStealthMode = inStealthMode;

            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing empties the dictionaries shared with whoever passed them to GetEvent;
            // Entity stays as it was until the next GetEvent overwrites it.
            this.CommanderSpotMap.Clear();
            this.PreviousCommanderSpotMap.Clear();
            this.InStealthMode = false;
        }
    }
}
