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

        public readonly Collection<Entity<Sim>> LastSeenBy = new();

        public FogOfWarAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mAttributes = value; }
        }

        /// <summary>
        /// An entity counts as detectable if it is visible now or still remembered.
        /// </summary>
        public bool EntityIsDetectable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.EntityIsMemorable || this.EntityIsVisible; }

        }

        public override bool EntityIsMemorable
        {
            // An entity stays remembered as long as any commander is listed in LastSeenBy.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.LastSeenBy.Count > 0; }
        }

        public override bool EntityIsInStealthMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.Attributes.StealthMode; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FogOfWarComponent Reserve(FogOfWarAttributes attributes)
        {
            FogOfWarComponent component = ComponentPool<FogOfWarComponent>.Singleton.GetObject();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.LastSeenBy.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpotState GetDefaultSpotState()
        {
            // A stealth entity defaults to Effective1KM. Any other entity defaults to Detected.
            return this.Attributes.StealthMode ? SpotState.Effective1KM : SpotState.Detected;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpotState GetPreviousSpotStateForCommanderOrDefault(Entity<Sim> commander)
        {
            var previousState = this.GetPreviousSpotState(commander);

            // None means no earlier state is known, so the default is used.
            if (previousState != SpotState.None)
            {
                return previousState;
            }

            return this.GetDefaultSpotState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasSpotStateChanged()
        {
            var spotMap = this.GetSpotMap();
            var previousSpotMap = this.GetPreviousSpotMap();
            foreach (var spot in spotMap)
            {
                var commander = spot.Key;
                var spotState = spot.Value;

                // Any Detected entry counts as a change on every call, even if it was Detected
                // before.
                if (spotState == SpotState.Detected)
                {
                    return true;
                }

                // A commander missing from the previous map counts as unchanged unless it is
                // Detected.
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
