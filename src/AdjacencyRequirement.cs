/*
 * Declares a data-defined requirement that names which adjacency attributes track neighbouring
 * entities and whether neighbours must be present or absent; it only holds settings and does not
 * evaluate anything itself.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AdjacencyRequirement : RequirementBase
    {
        /// <summary>
        /// A new requirement starts with no adjacency reference chosen and the MustHave mode, so an
        /// instance whose mode is never set checks that neighbours are present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AdjacencyRequirement()
        {
            AdjacencyType = null;
            RequirementType = AdjacencyRequirementType.MustHave;
        }

        [PropertyMetadata(enableAnimation: true, "Adjacency Type", "Requirement Settings", "The Adjacency Attributes that will be keeping track of adjacent buildings.")]
        public Reference<AdjacencyAttributes> AdjacencyType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [PropertyMetadata(enableAnimation: true, "Requirement Type", "Requirement Settings", "The type of requirement.  MUSTHAVE requires that there is at least 1 entity detected as Adjacent. MUSTNOTHAVE requires that there are no entities detected as adjacent.")]
        public AdjacencyRequirementType RequirementType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
