using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A unit type as the AI's army production reads it: whether it builds, the ability that makes
    /// it, its tags, its blueprint and its cost.
    /// </summary>
    public sealed class UnitTypeAttributes
    {
        public bool CanBuild;
        public bool IsOperableBuilder;
        public AbilityAttributes BuildAbility;
        public TagsAttributes Tags;
        public MobileTypeAttributes Mobile = new MobileTypeAttributes();
        public BuildCostAttributes BuildCost = new BuildCostAttributes();
    }
}
