/*
 * Declares a requirement type with no properties, so the type alone carries its meaning.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntityIsExecutingAbilityOrderRequirement : RequirementBase { }
}
