using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Adjacent configuration for entities as part of the blueprint data.
    /// </summary>
    [AttributeType]
    public sealed class AdjacencyAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// The setter falls back to DiplomacyState.Self for any value that fails IsValid, so this
        /// field never holds an invalid state set through the property.
        /// </summary>
        private DiplomacyState __diplomacyToValidate;

        /// <summary>
        /// Optional; no RequiredReference attribute, unlike the key and action references
        /// elsewhere.
        /// </summary>
        private Reference<RequirementBase> __requirements;

        /// <summary>
        /// Optional action reference; stored without any check.
        /// </summary>
        private Reference<ActionProviderBase> __actionOnAdjacencyAdded;

        /// <summary>
        /// Gets or set the diplomacy to use for validation between two entities.
        /// </summary>
        [PropertyMetadata(true, "Diplomacy To Validate", "Adjacency", "The diplomacy used for validation between this entity and the adjacent entity")]
        public DiplomacyState DiplomacyToValidate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __diplomacyToValidate;
            // An out-of-range enum value, for example from cast data, is silently replaced with
            // Self instead of throwing.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __diplomacyToValidate = value.IsValid() ? value : DiplomacyState.Self;
        }

        /// <summary>
        /// Gets or sets a requirement that neighboring entities must pass to be considered for adjacency validation.
        /// </summary>
        [PropertyMetadata(true, "Requirements", "Adjacency", "Neighboring entities must pass these requirements to be considered for adjacency.")]
        public Reference<RequirementBase> Requirements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __requirements;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __requirements = value;
        }

        /// <summary>
        /// Gets or sets the action that runs for a entity when adjacency is detected.
        /// </summary>
        [PropertyMetadata(true, "Action On Adjacency Added", "Adjacency", "The action that runs when an entity is detected as adjacent.")]
        public Reference<ActionProviderBase> ActionOnAdjacencyAdded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __actionOnAdjacencyAdded;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __actionOnAdjacencyAdded = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AdjacencyAttributes()
        {
        }
    }
}
