/*
 * Answers every request for an ability's dependencies with one shared empty array, so no caller
 * ever sees any dependencies.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    public sealed class AbilityAttributesStore
    {
        /// <summary>
        /// A single zero-length array is shared by every call. Because it is a fixed-size array,
        /// adding to it through IList throws.
        /// </summary>
        private static readonly AbilityAttributes[] sNone = new AbilityAttributes[0];

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IList<AbilityAttributes> GetCachedDependenciesByPriority(AbilityAttributes ability)
        {
            return sNone;
        }
    }
}
