namespace Carbon.Simulation
{
    using Carbon.Attributes;
    using Carbon.Core.Naming;
    using Carbon.Core;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>AI Settings for Harvesting.</summary>
    [AttributeType]
    public sealed class AIHarvestingAttributes : ObjectBase
    {
        /// <summary>Setter and Getter for the worker harvesting ability</summary>
        [PropertyMetadata(true, "Harvesting Ability", "Harvesting", "The ability used by worker to harvest resources from resource nodes.")]
        [RequiredReference]
        public Reference<AbilityAttributes> HarvestingAbility
        {
            // Required. EnsureHarvestProduction compares against this ability's Target and
            // searches the priority build queue for it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => harvestingAbility;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => harvestingAbility = value;
        }

        /// <summary>Setter and Getter for the worker return cargo ability</summary>
        [PropertyMetadata(true, "Return Cargo", "Harvesting", "The ability used by worker when returning harvested material to drop off point.")]
        [RequiredReference]
        public Reference<AbilityAttributes> ReturnCargoAbility
        {
            // Required. This ability is used when a worker carries harvested material back to a
            // drop-off point.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => returnCargoAbility;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => returnCargoAbility = value;
        }

        // Harvesting Resources

        /// <summary>Private member for harvesting ability</summary>
        private Reference<AbilityAttributes> harvestingAbility;

        /// <summary>Private member for return cargo ability</summary>
        private Reference<AbilityAttributes> returnCargoAbility;
    }
}
