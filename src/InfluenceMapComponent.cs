using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    // We use a struct type constraint here, to force the components that inherit from this to declare the type as value types.
    /// <summary>
    /// A component that has the base influence map data to calculate if enemies are close to an entity or not.
    /// </summary>
    public class InfluenceMapComponent<T> : PooledComponentBase<Sim, InfluenceMapComponent<T>> where T : struct, IEquatable<T>
    {
        /// <summary>
        /// Starting capacity of the ability dictionaries; more abilities still fit but cause
        /// reallocation.
        /// </summary>
        private const int kMaxAbilitiesActivatedAtOnce = 24;
        
        /// <summary>
        /// Areas of abilities that are active now, keyed by ability data.
        /// </summary>
        public readonly Dictionary<AbilityAttributes, InfluenceMap<T>> ActiveAOEAbilitiesMap;

        /// <summary>
        /// Areas that abilities may target, kept apart from the active ones.
        /// </summary>
        public readonly Dictionary<AbilityAttributes, InfluenceMap<T>> AbilitiesTargetingMaps;

        public readonly InfluenceMap<T> BaseDefenseMap;

        /// <summary>
        /// The AI's map of its owner (taken from a pool at its first update) and the behaviour that
        /// updates it.
        /// </summary>
        public InfluenceMap<T> InfluenceMap;

        public readonly InfluenceMapBehaviour<T> Behaviour = new InfluenceMapBehaviour<T>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMapComponent()
        {
            ActiveAOEAbilitiesMap = new Dictionary<AbilityAttributes, InfluenceMap<T>>(kMaxAbilitiesActivatedAtOnce);
            AbilitiesTargetingMaps = new Dictionary<AbilityAttributes, InfluenceMap<T>>(kMaxAbilitiesActivatedAtOnce);
            BaseDefenseMap = new InfluenceMap<T>();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // The ability areas belong to the entity that held the component; a reused instance
            // starts without any.
            ActiveAOEAbilitiesMap.Clear();
            AbilitiesTargetingMaps.Clear();
            InfluenceMap = null;
        }
    }
}
