/*
 * Requirement whose one setting chooses what must lie inside or outside the power grid;
 * PowerGridHelper.ShouldCheckInsidePowerGrid turns this type into an inside or outside check.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class PowerGridRequirement : RequirementBase
    {
        /// <summary>
        /// Starts at the enum's default value, since the constructor sets nothing.
        /// </summary>
        private PowerGridRequirementType mPowerGridRequirementType;

        [PropertyMetadata(true, "PowerGrid requirement type", "Requirement", "What need to be inside/outside of the power grid for this requirement to be valid.")]
        public PowerGridRequirementType PowerGridRequirementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mPowerGridRequirementType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mPowerGridRequirementType = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerGridRequirement()
        {
        }
    }
}
