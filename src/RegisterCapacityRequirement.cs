/*
 * Declares a requirement that points at a mandatory registry key and chooses whether to check for
 * free capacity or for at least one registered entity; it only holds settings and does not
 * evaluate them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class RegisterCapacityRequirement : RequirementBase
    {
        [PropertyMetadata(enableAnimation: true, "Registry", "Requirement Settings", "The Registry Attributes to check against the requirement.")]
        [RequiredReference]
        public Reference<EntityRegistryKeyAttributes> Registry { get; set; }

        [PropertyMetadata(enableAnimation: true, "Requirement Type", "Requirement Settings", "The mode for checking the requirement type.   HASSPACE will pass the requirement if there are less entities than capacity in the registry. ISNOTEMPTY will pass the requirement if there is at least 1 entity registered.")]
        public RegisterCapacityRequirementType RequirementType { get; set; }
    }
}
