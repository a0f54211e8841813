/*
 * Per-entity fog-of-war state built on the base class's CommanderSpotMap and
 * PreviousCommanderSpotMap, which hold each commander's current and previous spot state, plus the
 * LastSeenBy list. Visibility, memorability and detectability are derived from those collections.
 * Stealth and the default spot state come only from the Detectability in the attributes given at
 * Reserve. HasSpotStateChanged compares the two maps entry by entry, and
 * GetPreviousSpotStateForCommanderOrDefault reads the previous map, falling back to the
 * attribute-based default.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class FogOfWarComponent : FogOfWarComponentBase<Sim, FogOfWarComponent>
    {
        #region States
        private FogOfWarAttributes mAttributes;
        #endregion // States

        /// <summary>
        /// Cleared on release after the base release runs, so a reused component is not memorable
        /// until entries are added again.
        /// </summary>
        public readonly Collection<Entity<Sim>> LastSeenBy = new();

        public FogOfWarAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mAttributes = value; }
        }

        /// <summary>
        /// Example: LastSeenBy empty and every map entry Hidden gives false, while a single
        /// LastSeenBy entry alone gives true.
        /// </summary>
        public bool EntityIsDetectable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.EntityIsMemorable || this.EntityIsVisible; }

        }

        /// <summary>
        /// Visible now: some commander sees the entity this tick.
        /// </summary>
        public bool EntityIsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // An empty map returns false, and any state other than Hidden, not just Revealed,
                // counts as visible.
                foreach (var spot in this.CommanderSpotMap)
                {
                    if (spot.Value != SpotState.Hidden)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override bool EntityIsMemorable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.LastSeenBy.Count > 0; }
        }

        public override bool EntityIsInStealthMode
        {
            // The spot maps play no part in this check.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.Attributes.Detectability == Detectability.StealthMode; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FogOfWarComponent Reserve(FogOfWarAttributes attributes)
        {
            // Takes an instance from the pool, then sets the attributes that every
            // Detectability-based member reads.
            FogOfWarComponent component = Reserve();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            this.LastSeenBy.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpotState GetDefaultSpotState()
        {
            // An always revealed entity defaults to Revealed. Any other entity defaults to Hidden.
            return this.Attributes.Detectability == Detectability.AlwaysRevealed ? SpotState.Revealed : SpotState.Hidden;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpotState GetPreviousSpotStateForCommanderOrDefault(Entity<Sim> commander)
        {
            // Without an entry no earlier state is known, so the default is used.
            if (this.PreviousCommanderSpotMap.TryGetValue(commander, out var previousState))
            {
                return previousState;
            }

            return this.GetDefaultSpotState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasSpotStateChanged()
        {
            // Example: current {A: Hidden} with previous {A: Revealed} returns true, while current
            // {A: Hidden} with A absent from previous returns false.
            var spotMap = this.CommanderSpotMap;
            var previousSpotMap = this.PreviousCommanderSpotMap;
            foreach (var spot in spotMap)
            {
                var commander = spot.Key;
                var spotState = spot.Value;

                // Any Revealed entry counts as a change on every call, even if it was Revealed
                // before.
                if (spotState == SpotState.Revealed)
                {
                    return true;
                }

                // A commander missing from the previous map counts as unchanged unless it is
                // Revealed.
                if (previousSpotMap.TryGetValue(commander, out var previousSpotState)
                    && spotState != previousSpotState)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
