namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Attributes;
    using Core;
    using Simulation.Data;

    /// <summary>
    /// This <see cref="Attribute" /> has the references to the AI infrastructure tags.
    /// </summary>
    [AttributeType]
    public sealed class GlobalAIInfrastructureAttributes : ObjectBase
    {
        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the HQ Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "HQ Tag", "Tag", "The tag used to to know if the entity is a HQ building")]
        public Reference<Tag> HQTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Barracks Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Barracks Tag", "Tag", "The tag used to to know if the entity is Barracks building")]
        public Reference<Tag> BarracksTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Factory Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Factory Tag", "Tag", "The tag used to to know if the entity is a Factory building")]
        public Reference<Tag> FactoryTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Hangar Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Hangar Tag", "Tag", "The tag used to to know if the entity is a Hangar building")]
        public Reference<Tag> HangarTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Worker Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Worker Tag", "Tag", "The tag used to to know if the entity is a Worker")]
        public Reference<Tag> WorkerTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Infantry Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Infantry Tag", "Tag", "The tag used to to know if the entity is an Infantry unit")]
        public Reference<Tag> InfantryTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Vehicle Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Vehicle Tag", "Armor", "The tag used to to know if the entity is a Vehicle unit")]
        public Reference<Tag> VehicleTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Air Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Air Tag", "Tag", "The tag used to to know if the entity is an Air unit")]
        public Reference<Tag> AirTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Structure Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Building Tag", "Tag", "The tag used to to know if the entity is a Building")]
        public Reference<Tag> BuildingTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// A commander's build state kept on its own copy of these attributes: its build rules (an
        /// empty list turns the build order off), the time between two schedulings of a rule, its
        /// mining tier and army size limits, the overflow rules found, the scheduler's pre-check,
        /// the task target of an experimental building and the cycle of its building searches.
        /// </summary>
        public Carbon.Core.Collections.Collection<AIBuildRule> AIBuildRulesList = new Carbon.Core.Collections.Collection<AIBuildRule>();
        [PropertyMetadata(true, "Interval Between Build Rules", "BuildOrder", "The time before a build rule that fired may fire again.")]
        public Carbon.Core.Numerics.Q64.Real IntervalBetweenBuildRules { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = 1;

        [PropertyMetadata(true, "Max Mining Tier", "BuildOrder", "The highest mining tier the build order builds to.")]
        public int MaxMiningTier { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Max Army Size", "BuildOrder", "The number of owned types past which the build order builds nothing (zero: no limit).")]
        public int MaxArmySize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool HasCheckedOverflowBuildRules;
        public int NumberOfOverflowBuildRules;
        public bool PrecheckBuildSchedulerSucceeded;
        public bool HasCheckedTaskCompleteType;
        public Carbon.Core.Entities.Entity<Sim> ExperimentalCheckTaskTarget;
        public int BuildingSearchCycle;
    }
}
