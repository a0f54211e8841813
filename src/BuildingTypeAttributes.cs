using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A building type as the AI's army production reads it.
    /// </summary>
    public sealed class BuildingTypeAttributes
    {
        public bool CanEnqueue;
        public AbilityAttributes BuildAbility;
        public TagsAttributes Tags;
        public EntityBlueprint Embryo;
        public BuildCostAttributes BuildCost = new BuildCostAttributes();
        public int NumberProductionSlots;
    }
}
