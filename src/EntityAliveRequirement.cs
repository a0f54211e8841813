/*
 * A requirement type, marked as an attribute type, that declares no settings.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
  [AttributeType]
  public sealed class EntityAliveRequirement : RequirementBase
  {
  }
}
