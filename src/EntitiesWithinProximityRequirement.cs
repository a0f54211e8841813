/*
 * Editor-configured data for a requirement about the entities within a shape. It holds a required
 * shape and a list of count criteria, each pairing a diplomacy state and a filter requirement with
 * a comparison and a count. The PropertyMetadata attributes give the label, group and help text
 * shown for each property.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntitiesWithinProximityRequirement : RequirementBase
    {
        private ShapeAttributes mShape;
        /// <summary>
        /// Stays null until it is assigned, since the constructor creates no collection; the Shape
        /// reference, by contrast, is marked RequiredReference.
        /// </summary>
        private Collection<ProximityDataContainer> mProximityDataContainerCollection;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntitiesWithinProximityRequirement()
        {
        }

        [PropertyMetadata(true, "Radius", "Requirement Settings", "The shape that describes the proximity of the requirement.")]
        [RequiredReference]
        public ShapeAttributes Shape
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mShape; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mShape = value; }
        }

        [PropertyMetadata(true, "Entity Filter Criteria", "Requirement Settings", "The set of entity filter count criteria that must be satisfied for the requirement to pass.")]
        public Collection<ProximityDataContainer> ProximityDataContainerCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mProximityDataContainerCollection; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mProximityDataContainerCollection = value; }
        }
    }

    /// <summary>
    /// One criterion of the list: which entities count, by diplomacy state and filter requirement,
    /// and how their number is compared with EntityCount.
    /// </summary>
    public sealed class ProximityDataContainer
    {
        private DiplomacyState mDiplomacyState;
        /// <summary>
        /// Held as a Reference to RequirementBase, so any requirement type can act as the filter.
        /// </summary>
        private Reference<RequirementBase> mFilterRequirements;
        /// <summary>
        /// Per its metadata, this is the comparison between the number of matching entities and
        /// EntityCount.
        /// </summary>
        private OperationType mOperationType;
        private int mEntityCount;

        [PropertyMetadata(true, "Diplomacy State", "Requirement Settings", "The diplomacy state determines which entities are used for the requirement.")]
        public DiplomacyState DiplomacyState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mDiplomacyState; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mDiplomacyState = value; }
        }

        [PropertyMetadata(true, "Filter Requirements", "Requirement Settings", "The entity filter attributes.")]
        public Reference<RequirementBase> FilterRequirements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFilterRequirements; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mFilterRequirements = value; }
        }

        [PropertyMetadata(true, "Entity Operation", "Requirement Settings", "The comparison method to use for the entities.")]
        public OperationType OperationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mOperationType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mOperationType = value; }
        }

        [PropertyMetadata(true, "Entity count", "Requirement Settings", "The number of entities.")]
        [ValueRange(MinValue = 0)]
        public int EntityCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mEntityCount; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mEntityCount = value; }
        }
    }
}
