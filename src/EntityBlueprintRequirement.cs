/*
 * Declares a requirement whose only setting is a mandatory reference to the blueprint an entity
 * must have been initialized from.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntityBlueprintRequirement : RequirementBase
    {
        [PropertyMetadata(enableAnimation: true, "Blueprint", "Requirement Settings", "The blueprint that must have been used to initialize the entity in order to satisfy the requirement.")]
        [RequiredReference]
        public Reference<EntityBlueprint> Blueprint { get; set; }
    }
}
